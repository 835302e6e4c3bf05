namespace MelteLor.Callbacks
{
    /// <summary>
    /// Represents the callback info from the customCom game calls
    /// </summary>
    public class CustomCallbackObject : CallbackObject
    {
        #region Constructors
        /// <summary>
        /// Adds no parsing of its own; all handling comes from CallbackObject.
        /// </summary>
        public CustomCallbackObject() :base() { }
        #endregion Constructors
    }
}
