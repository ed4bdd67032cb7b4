namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    using Rallevex.Utils;
    using Rallevex.EnterpriseServices.DomainObjects2;

    /// <summary>
    /// Task that writes a row-version value, fixed when the task is made, into one object's
    /// row-version field.
    /// </summary>
    internal sealed class RowVersionPropertyUpdater : IDmoTask
    {
        readonly IDmoFieldInfo mRowVersionField;
        readonly object mDmoObject;
        readonly int mNewValue;

        public RowVersionPropertyUpdater(IDmoFieldInfo rowVersionField, object dmoObject, int newValue)
        {
            PCheck.IsNotNullA(rowVersionField, "rowVersionField");
            PCheck.IsNotNullA(dmoObject, "dmoObject");

            mRowVersionField = rowVersionField;
            mDmoObject = dmoObject;
            mNewValue = newValue;
        }

        public void Execute(IDmoSessionService session)
        {
            // Ignores the session; it only sets the in-memory property.
            mRowVersionField.SetValue(mDmoObject, mNewValue);
        }
    }
}
