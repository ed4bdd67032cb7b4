/*
 * Builds and serves, per id type, a name buffer: a string array indexed by numeric value, whose
 * slot holds that value's name or null. Names and values come from the pairs the configured
 * settings return. Masks are value lists also supplied by the settings, and a mask the settings
 * return as null falls back to the full set. The value, name and dictionary queries all read this
 * buffer, and NamedValue<TID> uses the same buffer for its names, so Init must have run before any
 * call here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;
using System.Reflection;

namespace Rallevex.Utils
{
    public static partial class NamedValue
    {
        /// <summary>
        /// Keyed by id type. The lambda turns the settings' pairs into the name buffer. Example:
        /// pairs (A,0) and (B,2) give maxValue 2 and the buffer [A, null, B].
        /// </summary>
        private static readonly OnLoadObjectCache<Type, string[]> mNameBufs =
            new OnLoadObjectCache<Type, string[]>(idType =>
            {
                var pairs = Settings.GetPairs(idType);
                // Starting at 0 means an empty pair list still yields a buffer of length 1 holding
                // only null.
                int maxValue = 0;
                foreach(var pair in pairs)
                {
                    // A negative value would have no array slot, so it throws instead of being
                    // stored.
                    if (pair.Value < 0)
                        throw new RallevexLibException("NamedValue的值不能小于0。(" + pair.Value + "/" + pair.Name + ")");
                    if (pair.Value > maxValue) maxValue = pair.Value;
                }
                // One slot per value from 0 to the largest, so gaps between values stay null.
                string[] buf = new string[maxValue + 1];
                foreach(var pair in pairs)
                {
                    string temp = buf[pair.Value];
                    // The duplicate check is a PCheck call, so it runs only in DEBUG builds;
                    // without it a repeated value keeps the last name.
                    PCheck.IsNull(temp, "NamedValue的值不能重复。(" + pair.Value + "/" + pair.Name + "/" + buf[pair.Value] + ")");
                    buf[pair.Value] = pair.Name;
                }

                return buf;
            });


        internal static string[] GetNameBuf(Type idType)
        {
            return mNameBufs[idType];
        }

        private static short[] GetMask(Type idType, string mask)
        {
            return Settings.GetMask(idType, mask);
        }

        /// <summary>
        /// get a mask's names
        /// </summary>
        /// <returns>mask's names</returns>
        public static string[] GetMasks(Type idType)
        {
            return Settings.GetMasks(idType);
        }

        /// <summary>
        /// get all values
        /// </summary>
        public static short[] GetValues(Type idType)
        {
            // Values are the indexes of the non-null slots, in ascending order: [A, null, B] gives
            // [0, 2].
            string[] buffer = GetNameBuf(idType);
            List<short> allValues = new List<short>(buffer.Length);
            for (short i = 0; i < buffer.Length; i++)
                if (buffer[i] != null) allValues.Add(i);
            return allValues.ToArray();
        }

        public static short[] GetValues(Type idType, string mask)
        {
            short[] maskValues = GetMask(idType, mask);
            // The mask's values are returned as the settings give them, without checking them
            // against the name buffer.
            return maskValues ?? GetValues(idType);
        }

        /// <summary>
        /// get all names
        /// </summary>
        public static string[] GetNames(Type idType)
        {
            // Names come back in ascending value order; empty slots are skipped.
            return GetNameBuf(idType).Where(name => name != null).ToArray();
        }

        public static string[] GetNames(Type idType, string mask)
        {
            short[] maskValues = GetMask(idType, mask);
            if (maskValues == null) return GetNames(idType);

            // Names follow the mask's order. Values whose slot is null are skipped. The first
            // value outside the buffer, negative or too large, ends the loop, so later mask values
            // are dropped.
            string[] buffer = GetNameBuf(idType);
            var maskNames = new List<string>(maskValues.Length);
            foreach (short val in maskValues)
            {
                try
                {
                    string name = buffer[val];
                    if (name != null) maskNames.Add(name);
                }
                catch (IndexOutOfRangeException)
                {
                    break;
                }
            }

            return maskNames.ToArray();
        }

        public static IDictionary<short, string> GetDictionary(Type idType)
        {
            string[] namebuf = GetNameBuf(idType);
            var result = new Dictionary<short, string>(namebuf.Length);
            for (short i = 0; i < namebuf.Length; i++)
                if (namebuf[i] != null)
                    result.Add(i, namebuf[i]);
            return result;
        }

        public static IDictionary<short, string> GetDictionary(Type idType, string mask)
        {
            // A null or empty mask returns the full dictionary without asking the settings.
            if (String.IsNullOrEmpty(mask)) return GetDictionary(idType);

            short[] maskValues = GetMask(idType, mask);
            if (maskValues == null) return GetDictionary(idType);

            var dict = new Dictionary<short, string>(maskValues.Length);
            string[] namebuf = GetNameBuf(idType);
            foreach (short val in maskValues)
            {
                try
                {
                    // Only the index error is caught, so a value repeated in the mask makes Add
                    // throw ArgumentException.
                    if (namebuf[val] != null) dict.Add(val, namebuf[val]);
                }
                catch (IndexOutOfRangeException)
                {
                    break;
                }
            }

            return dict;
        }

        public static NamedValueStorageType GetStorageType(Type idType)
        {
            // The largest value is the buffer length minus one. A buffer of length 256 gives 255,
            // which is Byte; length 257 gives 256, which needs Int16.
            int max = GetNameBuf(idType).Length - 1;
            if (max <= Byte.MaxValue) return NamedValueStorageType.Byte;
            return NamedValueStorageType.Int16;
        }

        private static bool doGetIsNamedValueType(Type type)
        {
            // Only a closed NamedValue<X> matches; the open generic definition and other generics
            // do not.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(NamedValue<>);
        }

        public static bool IsNamedValueType(this Type type)
        {
            // The type is passed through ReflectionUtil.UnWrapNullable before the generic check.
            type = ReflectionUtil.UnWrapNullable(type);
            return doGetIsNamedValueType(type);
        }

        public static bool IsNamedValueType(Type type, out Type idType)
        {
            type = ReflectionUtil.UnWrapNullable(type);
            if (doGetIsNamedValueType(type))
            {
                idType = type.GetGenericArguments()[0];
                return true;
            }

            idType = null;
            return false;
        }

        public static object Create(Type idType, short val)
        {
            Type namedValueType = typeof(NamedValue<>);
            // Reflection builds NamedValue<idType> through its public short constructor, so the
            // number keeps its value and only the id type changes.
            Type specilizedType = namedValueType.MakeGenericType(idType);
            return Activator.CreateInstance(specilizedType,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance, null,
                new object[] { val }, CultureInfo.InvariantCulture);
        }

        public static bool IsNamedValueType(ITypeDesc type)
        {
            // Only an IDotNetTypeDesc carries a .NET type to test; any other description counts as
            // not a NamedValue type.
            var idotNetTypeDesc = type as IDotNetTypeDesc;
            if (idotNetTypeDesc == null) return false;
            return IsNamedValueType(idotNetTypeDesc.Type);
        }

        public static bool IsNamedValueType(this ITypeDesc type, out Type idType)
        {
            var idotNetTypeDesc = type as IDotNetTypeDesc;
            if (idotNetTypeDesc == null)
            {
                idType = null;
                return false;
            }
            return IsNamedValueType(idotNetTypeDesc.Type, out idType);
        }

        public static Type GetIDType(Type namedValueType)
        {
            Type idType;
            bool ok = IsNamedValueType(namedValueType, out idType);
            // The assertion runs only under DEBUG; otherwise a non-NamedValue type returns null.
            PCheck.Assert(ok);
            return idType;
        }
    }
}
