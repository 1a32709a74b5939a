/*
 * Plays a named sound through PlaySoundW in coredll with flag 1 (asynchronous), and prints a
 * console message with the name if the call fails.
 */
using System;

namespace TVControl
{
    public class TSound
    {
        [System.Runtime.InteropServices.DllImport("coredll", EntryPoint = "PlaySoundW")]
        private static extern bool PlaySound(string pszSound, IntPtr hMod, uint fdwSound);

        public static void PlaySound(string name)
        {
            if (!PlaySound(name, System.IntPtr.Zero, 1))
            {
                Console.WriteLine(App.Menus.ResourceLoader.LoadEmbeddedString(0) + name);
            }
        }    
    }
}
