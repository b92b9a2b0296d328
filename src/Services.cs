using Misalio.Core.Models;
using Misalio.Model;
using Utils;

namespace Misalio.Core.Models
{
    public record LocalNotificationRequest(string Id, string Title, string Message, DateTimeOffset NotifyTime, (string Key, string Value) ActionData);
}

namespace Misalio.Core.Services
{
    public interface IBookInfoService
    {
        Task<BookDescription> GetBookDescriptionAsync(ISBN? isbn, bool firstInCart);
        Task<List<int>> SplitByLevelsAsync(ISBN? isbn, int quantity, bool firstInCart);
    }

    /// <summary>
    /// Book descriptions and price levels from the API, asked once per book.
    /// </summary>
    public class BookInfoService : IBookInfoService
    {
        private readonly Dictionary<string, BookDescription> _books = [];

        public async Task<BookDescription> GetBookDescriptionAsync(ISBN? isbn, bool firstInCart)
        {
            var key = isbn.Value.Value;
            lock (_books)
            {
                if (_books.TryGetValue(key, out var known)) return known;
            }
            var desc = await MisalioApi.GetBook(key);
            lock (_books)
            {
                _books[key] = desc;
            }
            return desc;
        }

        /// <summary>
        /// Fills the levels in order, each up to its MaxQuantity and the last with the rest, so 5
        /// copies over levels of 3 and more give [3, 2]; levels left empty are not listed.
        /// </summary>
        public async Task<List<int>> SplitByLevelsAsync(ISBN? isbn, int quantity, bool firstInCart)
        {
            var levels = (await GetBookDescriptionAsync(isbn, firstInCart)).Levels;
            var split = new List<int>();
            for (var i = 0; i < levels.Count && quantity > 0; i++)
            {
                var qty = i == levels.Count - 1 || levels[i].MaxQuantity <= 0 ? quantity : Math.Min(quantity, levels[i].MaxQuantity);
                split.Add(qty);
                quantity -= qty;
            }
            return split;
        }
    }

    /// <summary>
    /// Local notifications: Schedule hands a request to the phone through Scheduled, and the phone
    /// reports it opened through Opened, which moves it to NotificationReactions.
    /// </summary>
    public class NotificationsService
    {
        public List<LocalNotificationRequest> ScheduledLocalNotifications { get; } = [];
        public List<LocalNotificationRequest> NotificationReactions { get; } = [];
        public event Action<LocalNotificationRequest> Scheduled;

        public void Schedule(LocalNotificationRequest request)
        {
            ScheduledLocalNotifications.Add(request);
            Scheduled?.Invoke(request);
        }

        public void Opened(LocalNotificationRequest request)
        {
            ScheduledLocalNotifications.Remove(request);
            NotificationReactions.Add(request);
        }
    }
}
