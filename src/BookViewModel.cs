/*
 * Turns raw book fields into display values: both ISBNs are parsed with ISBN.Parse, and the price
 * is formatted with two decimals. For example, 4.5 becomes "$4.50" and "You earn $4.50".
 */
using Utils;

namespace CalroVio.NewPages
{
    public class BookViewModel
    {
        public string ImageUrl { get; }
        public string Title { get; }
        public ISBN ISBN13 { get; }
        public ISBN ISBN10 { get; }
        public string Price { get; }
        public string YouEarnText { get; }

        public BookViewModel(string imageUrl, string title, string isbn13, string isbn10, double price)
        {
            ImageUrl = imageUrl;
            Title = title;
            ISBN13 = ISBN.Parse(isbn13);
            ISBN10 = ISBN.Parse(isbn10);
            Price = $"${price:0.00}";
            YouEarnText = $"You earn ${price:0.00}";
        }
    }
}
