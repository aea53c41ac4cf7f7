namespace MelriLor.Store
{
    using System;

    [Serializable]
    public class DefaultPurchasingIdentifier
    {
        public string Identifier;
    }
}
