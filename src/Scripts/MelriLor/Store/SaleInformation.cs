namespace MelriLor.Store
{
    public class SaleInformation
    {
        public string Name { get; set; }
    }
}
