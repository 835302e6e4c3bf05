namespace HsTransferProtocolLibrary.Resources.Localization {
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class FastLoadPackgeStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal FastLoadPackgeStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("HsTransferProtocolLibrary.Resources.Localization.FastLoadPackgeStrings", typeof(FastLoadPackgeStrings).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
