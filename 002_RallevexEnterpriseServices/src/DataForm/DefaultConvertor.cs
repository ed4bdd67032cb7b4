/*
 * Converts raw user input to a column's ITypeDesc. The two shared instances differ only in whether
 * strings bound for object-kind targets are trimmed, and Default is the trimming one. Values
 * already of the target type pass through, and blank input becomes null, or LookupValue.Empty for
 * EtRelated. Money, named-value, lookup, EntityKey and Guid targets get their own conversions
 * before the fallback to Converter.ChangeType. FormatException is rethrown as
 * DFValidationException carrying the field prompt.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Guid=System.Guid;

namespace Rallevex.EnterpriseServices.DataForm
{
    public class DefaultConvertor : IDFConvertor
    {
        public static readonly DefaultConvertor TrimEnabled = new DefaultConvertor(true);
        public static readonly DefaultConvertor TrimDisabled = new DefaultConvertor(false);
        public static readonly DefaultConvertor Default = TrimEnabled;

        private readonly bool mEnableTrim;

        private DefaultConvertor(bool enableTrim)
        {
            mEnableTrim = enableTrim;
        }

        public object Convert(object value, ITypeDesc destType, IDFValidatorContext context)
        {
            try
            {
                // Shortcut for values that already have the target type. Object-kind targets are
                // excluded so that string input can still be trimmed further down.
                if (value != null && destType == TypeDesc.Get(value.GetType()) && destType.Kind != TypeKind.Object)
                    return value;
                if (IsNull(value, destType)) //null输入
                {
                    if (destType.Kind == TypeKind.EtRelated)
                    {
                        return LookupValue.Empty;
                    }
                    else
                    {
                        return null;
                    }
                }
                string strValue;
                //去除空格
                if (value.TryCastType(out strValue) && EnableTrim && destType.Kind == TypeKind.Object)
                {
                    return strValue.Trim();
                }

                Type valueType;
                if (destType.IsMoneyType(out valueType))
                {
                    return Money.Create(valueType, System.Convert.ToDecimal(value));
                }

                if (destType.IsNamedValueType(out valueType))
                {
                    return NamedValue.Create(valueType, System.Convert.ToInt16(value));
                }

                if (destType.Kind == TypeKind.EtRelated)
                {
                    return LookupValue.FromInt32(System.Convert.ToInt32(value));
                }

                if (destType == TypeDesc.Get(typeof(EntityKey)))
                {
                    // The input is first converted recursively to long, so strings and other
                    // numbers follow the same rules and format checks before becoming an
                    // EntityKey.
                    return EntityKey.FromInt64((long)Convert(value,TypeDesc.Get(typeof(long)),context));
                }
                if (destType.Kind == TypeKind.Guid && value is string)
                {
                    return Guid.Parse((string)value);
                }
                try
                {
                    return Converter.ChangeType(value, destType);
                }
                catch (InvalidCastException ex)
                {
                    throw new RallevexLibException("不能将'" + (ReflectionUtil.SafeTypeName(value)) + "'转换为'" + destType.FullName +
                                                "'类型", ex);
                }
            }
           catch(FormatException ex)
           {
               throw new DFValidationException(context.FieldPrompt + "输入不正确，'" + value + "'格式不正确",ex);
           }
        }



        /// <summary>
        /// Null always counts as blank. Whitespace-only strings count as blank only for non-object
        /// targets, so an object-kind field keeps "  " and Convert trims it to an empty string when
        /// trimming is on.
        /// </summary>
        private static bool IsNull(object value, ITypeDesc destType)
        {
            if (value == null)
                return true;
            if (destType.Kind != TypeKind.Object)
            {
                var stringVal = value as string;
                if (stringVal != null)
                {
                    stringVal = stringVal.Trim();
                    if (stringVal.Length == 0)
                        return true;
                }
            }
            return false;
        }

        public bool EnableTrim
        {
            get
            {
                return mEnableTrim;
            }
        }
    }
}
