/*
 * Defines the book model: condition and edition enums, cart items with an in-memory cart, and book
 * descriptions with price levels. CartUtils prices an item in two steps. It asks the book-info
 * service for the description and for the quantity's split across levels, then multiplies each
 * share by that level's price. The cart total adds the items one await at a time.
 */
using Misalio.Core.Services;
using Utils;

namespace Misalio.Model
{
    public enum BookCondition { Good, LikeNew, Acceptable }

    public enum BookEdition { Regular, International }

    public static class BookConditionExtensions
    {
        /// <summary>
        /// Only LikeNew gets a space; every other value is shown as declared.
        /// </summary>
        public static string ToHumanString(this BookCondition condition) =>
            condition == BookCondition.LikeNew ? "Like new" : condition.ToString();
    }

    public class CartItem2
    {
        /// <summary>
        /// Must be set before pricing, because BookInfoService reads isbn.Value.
        /// </summary>
        public ISBN? ISBN13 { get; set; }
        public int Quantity { get; set; }
        public BookCondition Condition { get; set; }
        public BookEdition Edition { get; set; }
        public bool FirstInCart { get; set; }
    }

    public interface ICart
    {
        List<CartItem2> Items { get; }
        void Clear();
    }

    public class Cart : ICart
    {
        /// <summary>
        /// A plain list with no locking. Clear empties it in place, so anyone holding Items sees
        /// the change.
        /// </summary>
        public List<CartItem2> Items { get; } = [];

        public void Clear() => Items.Clear();
    }

    /// <summary>
    /// One price level of a book: up to MaxQuantity copies (any number when 0, and always on the
    /// last level) are bought at Price.
    /// </summary>
    public class PriceLevel
    {
        public int MaxQuantity { get; set; }
        public double Price { get; set; }
    }

    public class BookDescription
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string ISBN13 { get; set; }
        public string ISBN10 { get; set; }
        public List<PriceLevel> Levels { get; set; } = [];
    }

    public static class CartUtils
    {
        /// <summary>
        /// The item's offer: each level's share of the quantity times that level's price.
        /// </summary>
        public static async Task<double> GetPriceAsync(CartItem2 item, IBookInfoService bookInfo)
        {
            var desc = await bookInfo.GetBookDescriptionAsync(item.ISBN13, item.FirstInCart);
            var quantities = await bookInfo.SplitByLevelsAsync(item.ISBN13, item.Quantity, item.FirstInCart);
            // Select's index is the level number, so the split must follow desc.Levels in order.
            // For example, [3, 2] on prices 4.00 and 3.50 gives 12.00 + 7.00 = 19.00, rounded to
            // cents.
            return Math.Round(quantities.Select((qty, level) => qty * desc.Levels[level].Price).Sum(), 2);
        }

        public static async Task<double> GetTotalOffer(this ICart cart, IBookInfoService bookInfo)
        {
            var total = 0.0;
            foreach (var item in cart.Items)
            {
                // Items are priced one after another, each already rounded. The sum is rounded
                // again to absorb floating-point drift, so 0.1 + 0.2 gives 0.3.
                total += await GetPriceAsync(item, bookInfo);
            }
            return Math.Round(total, 2);
        }
    }
}
