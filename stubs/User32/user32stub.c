/*
 * Stand-in for the one user32.dll function the program calls that Mono lacks on this host:
 * SetForegroundWindow (UnsafeNativeMethods.cs). DocumentCapture.exe.config maps it here for Mono
 * (dllmap); dotnet build compiles this file into libuser32stub.so beside the exe. There is no
 * Windows desktop to bring a window to the front of, so it does nothing and returns FALSE, as
 * Windows does when it declines the request.
 */
int SetForegroundWindow(void *hWnd)
{
    (void)hWnd;
    return 0;
}
