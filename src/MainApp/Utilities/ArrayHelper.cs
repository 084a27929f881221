using System;

namespace Honeywell.SPMFlex.MainApp.Utilities
{
    public static class ArrayHelper
    {
        // Gives the array the new size, keeping what fits and filling the rest with defaults.
        public static void Resize<T>(ref T[] array, int newSize)
        {
            Array.Resize<T>(ref array, newSize);
        }
    }
}
