/*
 * Fills array ranges with one value, wraps reflection lookups of a private field or public
 * property, and rounds up to a power of two. Each MemSet overload writes the first 32 elements, or
 * fewer, directly, then repeatedly copies the already filled prefix forward with Buffer.BlockCopy,
 * doubling the block each time.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SharpDepend.Classes
{
    public static class PeformanceHelper
    {
        public static void MemSet(byte[] array, int offset, int length, byte value)
        {
            int blockSize = 32;
            int index = 0;

            int nloop = Math.Min(blockSize, length);
            while (index < nloop)
                array[offset + index++] = value;

            // blockSize equals index at every pass, so the copied prefix is always filled and
            // never overlaps its destination. For length 100, elements 0..31 are set, 32 are
            // copied to 32..63, then 36 to 64..99. A zero or negative length writes nothing.
            nloop = length;
            while (index < nloop)
            {
                Buffer.BlockCopy(array, offset, array, offset + index, Math.Min(blockSize, nloop - index));
                index += blockSize;
                blockSize *= 2;
            }
        }

        public static void MemSet(int[] array, int offset, int length, int value)
        {
            int blockSize = 32;
            int index = 0;

            int nloop = Math.Min(blockSize, length);
            while (index < nloop)
                array[offset + index++] = value;


            nloop = length;
            while (index < nloop)
            {
                // BlockCopy counts bytes, so positions and counts are multiplied by the element
                // size; the byte overload needs no scaling.
                Buffer.BlockCopy(array, offset * sizeof(int), array, (offset + index) * sizeof(int), Math.Min(blockSize, nloop - index) * sizeof(int));
                index += blockSize;
                blockSize *= 2;
            }
        }

        public static void MemSet(double[] array, int offset, int length, double value)
        {
            int blockSize = 32;
            int index = 0;

            int nloop = Math.Min(blockSize, length);
            while (index < nloop)
                array[offset + index++] = value;

            nloop = length;
            while (index < nloop)
            {
                Buffer.BlockCopy(array, offset * sizeof(double), array, (offset + index) * sizeof(double), Math.Min(blockSize, nloop - index) * sizeof(double));
                index += blockSize;
                blockSize *= 2;
            }
        }

        public static object GetPrivateField<T>(Type type, string field, object fromInstance)
        {
            // Finds only non-public instance fields; a missing field throws NullReferenceException
            // and a wrong T throws InvalidCastException, and the value comes back boxed as object.
            return (T)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fromInstance);
        }

        public static T GetProperty<T>(Type type, string property, object fromInstance, out bool ok)
        {
            ok = false;

            // Finds public properties only; ok says whether one was found, while a throwing getter
            // or a wrong T still raises an exception.
            PropertyInfo viewField = type.GetProperty(property);
            if (viewField == null)
            {
                return default(T);
            }

            ok = true;

            return (T)viewField.GetValue(fromInstance, null);
        }

        /// <summary>
        /// Получает степень 2, которая больше или равно данному числу
        /// </summary>
        /// <param name="x">Исходное число</param>
        /// <returns>Ближайшая большая степень 2</returns>
        public static uint NearestPowerOfTwo(uint x)
        {
            // Subtracting one keeps exact powers unchanged, and the shifts copy the top set bit
            // into every lower bit. For 5: 4, then 6, then 7, returned as 8. Zero wraps to all
            // ones and returns 0, as do inputs above 2^31.
            x--;
            x |= x >> 1;
            x |= x >> 2;
            x |= x >> 4;
            x |= x >> 8;
            x |= x >> 16;
            return ++x;
        }
    }
}
