namespace XMC.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("XMC.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Base64 of the DER X.509 RSA public key that long registration keys are checked against.
        /// </summary>
        internal static string XMetersPublicKey
        {
            get { return ResourceManager.GetString("XMetersPublicKey"); }
        }
    }
}
