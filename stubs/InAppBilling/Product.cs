// Stand-ins for Xamarin.InAppBilling's Product (an item of the store) and Purchase (an item bought).
namespace Xamarin.InAppBilling
{
    public class Product
    {
        public string ProductId { get; set; }
        public string Type { get; set; }

        public override string ToString()
        {
            return ProductId;
        }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
    }
}
