// Stands in for System.Windows.Forms.MessageBox (Windows Forms is not part of .NET on Linux):
// SDL2's simple message box (SDL2 is already loaded by MonoGame), else standard error.
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
    public static class MessageBox
    {
        [DllImport("libSDL2-2.0.so.0", EntryPoint = "SDL_ShowSimpleMessageBox")]
        static extern int ShowLinux(uint flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string title, [MarshalAs(UnmanagedType.LPUTF8Str)] string message, IntPtr window);
        [DllImport("SDL2", EntryPoint = "SDL_ShowSimpleMessageBox")]
        static extern int ShowOther(uint flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string title, [MarshalAs(UnmanagedType.LPUTF8Str)] string message, IntPtr window);

        /// <summary>Blocks until the player closes the box.</summary>
        public static void Show(string text, string caption)
        {
            const uint SDL_MESSAGEBOX_ERROR = 0x10;
            try
            {
                if ((OperatingSystem.IsLinux() ? ShowLinux(SDL_MESSAGEBOX_ERROR, caption, text, IntPtr.Zero) : ShowOther(SDL_MESSAGEBOX_ERROR, caption, text, IntPtr.Zero)) == 0)
                    return;
            }
            catch (Exception) { }
            Console.Error.WriteLine(caption + ": " + text);
        }
    }
}
