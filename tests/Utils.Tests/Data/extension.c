/* Test data for ExtensionLibrariesChecker: the smallest DLLs that export, or not, the extension
   entry point. Built with Debian's mingw-w64 (gcc-mingw-w64-i686-win32, gcc-mingw-w64-x86-64-win32):
     printf 'EXPORTS\n_RVExtension@12 = RVExtension@12\n' > ext32.def
     i686-w64-mingw32-gcc -shared -s -nostdlib -DENTRY -o ext32.dll extension.c ext32.def
     x86_64-w64-mingw32-gcc -shared -s -nostdlib -DENTRY -o ext64.dll extension.c
     i686-w64-mingw32-gcc -shared -s -nostdlib -o other32.dll extension.c */
#ifdef ENTRY
__declspec(dllexport) void __stdcall RVExtension(char *output, int outputSize, const char *function)
{
    output[0] = 0;
}
#else
__declspec(dllexport) int Other(void)
{
    return 0;
}
#endif
