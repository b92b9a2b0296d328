/*
 * Plain data shapes for the checkout: what it is opened with, the thank-you hand-off, and the
 * promo and order bodies that MisalioApi sends to or reads from the web API.
 */
namespace Misalio.CheckoutPageData
{
    /// <summary>
    /// What the checkout is opened with: the user's PayPal data, country and session.
    /// </summary>
    public class CheckoutParams
    {
        /// <summary>
        /// Getter-only and created here, so the nested objects are never null. Callers fill in
        /// their settable fields instead of replacing them.
        /// </summary>
        public PayloadInfo Payload { get; } = new();
        public UserInfo User { get; } = new();
        public Session Session { get; } = new();

        public class PayloadInfo
        {
            public PaypalData data { get; } = new();
        }

        public class PaypalData
        {
            public string paypalEmail { get; set; }
            public bool paypalEmailConfirmed { get; set; }
        }

        public class UserInfo
        {
            public string country { get; set; }
        }
    }

    /// <summary>
    /// Referenced by both CheckoutParams and ThankYouParams, so it is declared at namespace level
    /// rather than nested.
    /// </summary>
    public class Session
    {
        public string token { get; set; }
        public string userId { get; set; }
    }

    public record ThankYouParams(Session Session, double Offer, string OrderId);
}

namespace Misalio.CheckoutPageData3
{
    public class SubmitRequest
    {
        public string bonusId { get; set; }
        public string paypalEmail { get; set; }
        public string payType { get; set; }
        public string token { get; set; }
        public string userId { get; set; }
        public List<Product> products { get; set; }

        public class Product
        {
            public string edition { get; set; }
            public string condition { get; set; }
            public int level { get; set; }
            public string isbn13 { get; set; }
            public int qty { get; set; }
        }
    }

    public class SubmitResponse
    {
        public string orderId { get; set; }
    }

    public class CheckPromoResponse
    {
        /// <summary>
        /// MisalioApi.CheckPromo unwraps this down to result.payload and returns only that.
        /// </summary>
        public Result result { get; set; }

        public class Result
        {
            public Payload payload { get; set; }

            public class Payload
            {
                public string bonusId { get; set; }
                public double bonusAmount { get; set; }
            }
        }
    }
}
