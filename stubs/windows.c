/* Stand-in for Windows' kernel32.dll and user32.dll, which Linux lacks: only the three
   console and menu calls that Program.cs declares. There is no console window here, so
   GetConsoleWindow and GetSystemMenu give a null handle and DeleteMenu removes nothing (0). */
void *GetConsoleWindow(void)
{
    return 0;
}

void *GetSystemMenu(void *hWnd, int bRevert)
{
    return 0;
}

int DeleteMenu(void *hMenu, int nPosition, int wFlags)
{
    return 0;
}
