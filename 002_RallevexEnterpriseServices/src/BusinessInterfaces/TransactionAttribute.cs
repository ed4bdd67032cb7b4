namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
    /// <summary>
    ///     Determines the operating mode for implementations.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Method)]
    public sealed class TransactionAttribute : global::System.Attribute
    {
        /// <summary>
        /// Assigned only in the constructor. When the attribute is applied, both values come from
        /// constant arguments written at the declaration.
        /// </summary>
        private readonly bool mSafeMode;
        private readonly TransactionOption mOption;

        /// <summary>
        ///     Initializes an instance of <see cref="TransactionAttribute" />.
        /// </summary>
        /// <param name="option">The <see cref="Option" />.</param>
        public TransactionAttribute(TransactionOption option)
            : this(option, false)
        {
        }

        /// <summary>
        ///     Initializes an instance of <see cref="TransactionAttribute" />.
        /// </summary>
        /// <param name="option">The <see cref="Option" />.</param>
        /// <param name="safeMode">A value specifying the <see cref="SafeMode" />.</param>
        public TransactionAttribute(TransactionOption option, bool safeMode)
        {
            mOption = option;
            mSafeMode = safeMode;
        }

        /// <summary>
        ///     Gets a constant value indicating that calls to persist operations using implementations implementing
        ///     this interface should automatically persist changes upon every call.
        /// </summary>
        public bool SafeMode
        {
            get { return mSafeMode; }
        }

        /// <summary>
        ///     Gets a constant value specifying the operating mode to use with the implementation.
        /// </summary>
        public TransactionOption Option
        {
            get { return mOption; }
        }

        /// <summary>
        /// Shared markers created through the one-argument constructor, so both report SafeMode as
        /// false. Nothing can change an instance after construction, which lets one instance be
        /// handed to every caller.
        /// </summary>
        internal static readonly TransactionAttribute Required = new TransactionAttribute(TransactionOption.Required);
        internal static readonly TransactionAttribute Supported = new TransactionAttribute(TransactionOption.Supported);
    }
}
