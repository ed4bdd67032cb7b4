/*
 * Wraps a value converter so that each value read from the database is added to a running total.
 * FromDB returns the total so far rather than the row's own value. The adder is chosen once from
 * the wrapped type: decimal, int or a Money type. Reset clears the total, and Add folds in a value
 * supplied directly.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal sealed class SumUpTypeConverter : DmoTypeConverterWrapBase
    {
        /// <summary>
        /// Null until the first value arrives; each adder treats null as meaning there is no total
        /// yet.
        /// </summary>
        private object mSum = null;
        private readonly ISumService mSumService = null;

        public SumUpTypeConverter(IDmoTypeConverter baseConverter)
            : base(baseConverter)
        {
            mSumService = Create(baseConverter.Type);
        }

        #region IDmoTypeConverter Members

        public override object FromDB(IDmoSessionService session, System.Data.IDataRecord record, int startIndex, object owner)
        {
            // For example, int values 3, null and 4 return 3, then 3, then 7.
            mSum = mSumService.Add(mSum, base.FromDB(session, record, startIndex, owner));
            return mSum;
        }

        #endregion

        public void Add(object fieldValue)
        {
            mSum = mSumService.Add(mSum, fieldValue);
        }

        public void Reset()
        {
            mSum = null;
        }

        private interface ISumService
        {
            object Add(object x, object y);
        }

        private static ISumService Create(ITypeDesc t)
        {
            // The Decimal and Int kinds are checked before the Money test.
            if (t.Kind == TypeKind.Decimal)
            {
                return (ISumService)new DecimalSumService();
            }
            else if (t.Kind == TypeKind.Int)
            {
                return (ISumService)new IntSumService();
            }
            Type valueType;
            if (Money.IsMoneyType(t, out valueType))
            {
                // The money adder is built by reflection, because its type argument is only known
                // at runtime from IsMoneyType.
                return (ISumService)Activator.CreateInstance(typeof(MoneySumService<>).MakeGenericType(valueType));
            }

            PCheck.Fail("SumUp函数不支持类型" + t.FullName);

            // Unsupported types end here, so construction never proceeds without an adder.
            throw new RallevexLibException("Internal error: d2bfa23a-75ec-4579-86ab-8023ca3bd4a5");
        }

        private sealed class IntSumService : ISumService
        {
            public object Add(object x, object y)
            {
                if (x == null)
                    return y ?? 0;
                if (y == null)
                    return x;
                return (int)x + (int)y;
            }
        }

        private sealed class DecimalSumService : ISumService
        {
            public object Add(object x, object y)
            {
                if (x == null)
                    return y ?? new decimal(0);
                if (y == null)
                    return x;
                return (decimal)x + (decimal)y;
            }
        }

        private sealed class MoneySumService<TID> : ISumService
        {
            public object Add(object x, object y)
            {
                if (x == null)
                    return y ?? (Money<TID>)new decimal(0);
                if (y == null)
                    return x;
                return (Money<TID>)x + (Money<TID>)y;
            }
        }
    }
}
