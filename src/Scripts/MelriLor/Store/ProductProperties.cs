namespace MelriLor.Store
{
    using System;
    using System.Collections.Generic;

    // Free-form string properties of a product (e.g. reward_id, count_regular).
    [Serializable]
    public class ProductProperties : Dictionary<string, string>
    {
    }
}
