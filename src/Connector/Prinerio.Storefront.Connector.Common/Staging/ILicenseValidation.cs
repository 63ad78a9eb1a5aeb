namespace Prinerio.Storefront.Connector {
    internal interface ILicenseValidation
    {
        void Validate();
    }
}
