/*
 * Detects changes to stored values by pairing each value with a checksum. Encrypt leaves the value
 * untouched and returns its checksum, which is the sum of its bytes modulo HashKey. Decrypt
 * recomputes that checksum, returns the value when it matches, and quits the application when it
 * does not. HashKey is picked at random on the first Encrypt call, and until then Decrypt returns
 * values unchecked. The int, float and double overloads hash different byte layouts, so each value
 * must be checked with the overload that produced its checksum.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace utils
{
    //security class for memory hook.
    public class MemoryProtect : MonoBehaviour
    {
        /// <summary>
        /// -1 means no key has been chosen yet. Random.Range with ints excludes its upper bound, so
        /// the key falls in 23..2332.
        /// </summary>
        public static int HashKey = -1;

        /// <summary>
        /// Example: 300 has bytes 44 and 1 plus two zeros, which sum to 45; with a HashKey of 23
        /// the checksum is 22. Byte order does not affect the sum.
        /// </summary>
        public static int Encrypt(int value)
        {
            if (HashKey < 0)
            {
                HashKey = UnityEngine.Random.Range(23, 2333);
            }
            return GetHashCode(value);  
        }

        public static int Encrypt(float value)
        {
            if (HashKey < 0)
            {
                HashKey = UnityEngine.Random.Range(23, 2333);
            }
            return GetHashCode(value);
        }

        public static int Encrypt(double value)
        {
            if (HashKey < 0)
            {
                HashKey = UnityEngine.Random.Range(23, 2333);
            }
            return GetHashCode(value);
        }

        public static int Decrypt(int encryptValue, int shadowValue)
        {
            if (HashKey < 0)
            {
                return encryptValue;
            }
            if (shadowValue == GetHashCode(encryptValue))
            {
                return encryptValue;
            }
            // Application.Quit does not end this call, so Int32.MaxValue is still returned to the
            // caller. In the editor, Quit has no effect.
            Application.Quit();
            return Int32.MaxValue;
        }
        public static float Decrypt(float encryptValue, int shadowValue)
        {
            if (HashKey < 0)
            {
                return encryptValue;
            }

            if (shadowValue == GetHashCode(encryptValue))
            {
                return encryptValue;
            }
            Application.Quit();
            return float.MaxValue;
        }

        public static double Decrypt(double encryptValue, int shadowValue)
        {
            if (HashKey < 0)
            {
                return encryptValue;
            }

            if (shadowValue == GetHashCode(encryptValue))
            {
                return encryptValue;
            }
            Application.Quit();
            return Double.MaxValue;
        }

        /// <summary>
        /// The byte sum of an int is never negative and at most 1020, so results lie in
        /// 0..HashKey-1.
        /// </summary>
        static int GetHashCode( int value )
        {
            int hashCode = 0;

            byte[] bytes = BitConverter.GetBytes(value);

            for (int i = 0; i < bytes.Length; i++)
            {
                hashCode += bytes[i];
            }
            hashCode = hashCode % HashKey;
            return hashCode; 
        }

        /// <summary>
        /// A double has eight bytes, so the sum is at most 2040 before the modulo.
        /// </summary>
        static int GetHashCode(double value)
        {
            int hashCode = 0;

            byte[] bytes = BitConverter.GetBytes(value);

            for (int i = 0; i < bytes.Length; i++)
            {
                hashCode += bytes[i];
            }

            hashCode = hashCode % HashKey;
            return hashCode;
        }

        static int GetHashCode(float value)
        {
            int hashCode = 0;

            byte[] bytes = BitConverter.GetBytes(value);

            for (int i = 0; i < bytes.Length; i++)
            {
                hashCode += bytes[i];
            }
            hashCode = hashCode % HashKey;
            return hashCode;
        }

        /// <summary>
        /// Null arrays are skipped, and the sum may wrap. Like Encrypt, this sets HashKey if it is
        /// not yet set.
        /// </summary>
        public static int UnChangeIntArrayEncrypt(List<int[]> value)
        {
            if (HashKey < 0)
            {
                HashKey = UnityEngine.Random.Range(23, 2333);
            }
            int hashCode = 0;
            foreach (int[] catagory in value)
            {
                if (catagory != null)
                {
                    for (int i = 0; i < catagory.Length; i++)
                    {
                        hashCode += catagory[i];
                    }
                }
            }

            int cs = GetHashCode(hashCode);
            return cs;
        }
        /// <summary>
        /// Recomputes the array sum and checks it against the shadow value; on a match it returns
        /// shadowValue rather than the sum. It never picks a key itself, so Encrypt or
        /// UnChangeIntArrayEncrypt must have run first.
        /// </summary>
        public static int UnChangeIntArrayDecrypt(List<int[]> value, int shadowValue)
        {
            int hashCode = 0;
            foreach (int[] catagory in value)
            {
                if (catagory != null)
                {
                    for (int i = 0; i < catagory.Length; i++)
                    {
                        hashCode += catagory[i];
                    }
                }
            }

            if (shadowValue == GetHashCode(hashCode))
            {
                return shadowValue;
            }
            Application.Quit();
            return Int32.MaxValue;
        }
    }
}
