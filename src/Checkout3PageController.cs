/*
 * Runs the third checkout page. RunAsync sets the payment method, the book list and the bonus
 * offer on the widget, then waits on the storyboard state. The widget calls back into this
 * controller as its listener, and those handlers complete the state with back, change-PayPal,
 * order-details, terms or thank-you outcomes. UpdateOfferAndBonusAsync is shared by setup, coupon
 * apply and remove, and submission. It recomputes the cart offer, checks the bonus code and stores
 * the result in _bonus and _totalOfferWithBonus, which SellBooks reads after refreshing them.
 */
using Misalio;
using Misalio.CheckoutPageData;
using Misalio.CheckoutPageData3;
using Misalio.Model;
using Misalio.Storyboards;
using Utils;

namespace CalroVio.NewPages
{
	internal class Checkout3PageController : DefaultPageControllerBase
	{
		public override DefaultPageWidgetBase Page => _page;

		private readonly Checkout3PageWidget _page;
		private readonly MisalioServicesContainer _servicesContainer;
		private readonly TrackerComponent _eventTracker;
		private readonly Services.IAlertService _alertService;
		private readonly ICart _cart;
		private readonly Misalio.Core.Services.IBookInfoService _bookInfoService;

		/// <summary>
		/// Set by RunAsync and completed by every navigation handler, so RunAsync must run before
		/// any handler is called.
		/// </summary>
		private MainStoryboardTemplate2.CheckoutState _state;
		private CheckoutParams _checkoutParams;
		/// <summary>
		/// Holds the PayPal email only when the payload marks it confirmed, otherwise an empty
		/// string, so IsEmail checks treat an unconfirmed address as missing.
		/// </summary>
		private string _paypalEmail;
		/// <summary>
		/// Result of the last successful promo check, or null when no code applies; its bonusId
		/// goes into the submit request.
		/// </summary>
		private CheckPromoResponse.Result.Payload _bonus;
		/// <summary>
		/// Cart offer plus bonus amount, or the plain offer when there is no bonus or the check
		/// failed; this value is handed to the thank-you page.
		/// </summary>
		private double _totalOfferWithBonus;

		public Checkout3PageController(MisalioServicesContainer servicesContainer, TrackerComponent eventTracker, Services.IAlertService alertService)
		{
			_servicesContainer = servicesContainer;
			_eventTracker = eventTracker;
			_alertService = alertService;

			_cart = servicesContainer.Cart;
			_bookInfoService = servicesContainer.BookInfo;
			_page = new Checkout3PageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo)
			{
				Listener = this
			};
		}

		internal async Task RunAsync(MainStoryboardTemplate2.CheckoutState state, CheckoutParams checkoutParams)
		{
			_state = state;
			_checkoutParams = checkoutParams;

			_paypalEmail = checkoutParams.Payload.data.paypalEmailConfirmed ? checkoutParams.Payload.data.paypalEmail : "";

			// For "CA" users only PayPal is offered; without a confirmed email the alert completes
			// the state with change-PayPal or back and returns before anything is loaded.
			if (checkoutParams.User.country == "CA")
			{
				_page.IsCheckMethodAvailable = false;
				_page.IsPaypalMethod = true;
				if (_paypalEmail.IsEmail() == false)
				{
					var res = await _alertService.DisplayAlert("Connect your PayPal account", "Please link your PayPal account to receive payments from MisaLio.", "Connect PayPal", "Cancel");
					if (res)
					{
						_state.CompleteWithChangePaypal();
					}
					else
					{
						_state.CompleteWithBack();
					}

					return;
				}
			}
			else
			{
				_page.IsCheckMethodAvailable = true;
				// Other countries may pick either method, starting from the choice that
				// UseCheckPayment or UsePaypalPayment last saved in config.
				_page.IsPaypalMethod = _servicesContainer.Config.Checkout_IsPaypalMethod;
			}

			_page.PayPalEmail = _paypalEmail;
			_page.IsAgreed = false;

			using (LoadingUsing())
			{
				await MisalioApi.MinTotal(_checkoutParams.User.country);

				//setup books
				var books = new List<(string imageUrl, string title)>();
				// Descriptions are fetched one item at a time in cart order, so the books shown
				// follow _cart.Items.
				foreach (var item in _cart.Items)
				{
					var desc = await _bookInfoService.GetBookDescriptionAsync(item.ISBN13.Value, item.FirstInCart);
					books.Add((desc.ImageUrl, desc.Title));
				}

				_page.SetBooks(books);

				//setup offer
				var (success, message) = await UpdateOfferAndBonusAsync(_servicesContainer.Config.SharedBonusCode);
				// The saved shared code is reapplied on entry; if it fails, the code is cleared
				// and the message is shown, but the page stays usable.
				if (!success)
				{
					await _alertService.DisplayAlert("Bonus code", message, "OK");
				}
			}

			// RunAsync returns only after a handler or HardwareClose completes the state.
			await state.GetResult();
		}

		public override bool HardwareClose()
		{
			_state.CompleteWithBack();
			return true;
		}

		public void IsAgreedChanged()
		{
			_eventTracker.TrackEvent("IAgreePressed", "selected", _page.IsAgreed);
		}

		public void UseCheckPayment()
		{
			_eventTracker.TrackEvent("CheckSelected");
			_servicesContainer.Config.Checkout_IsPaypalMethod = false;
			_page.IsPaypalMethod = false;
		}

		public async void UsePaypalPayment()
		{
			_eventTracker.TrackEvent("PaypalSelected");
			// PayPal takes effect only with a confirmed email; otherwise Confirm leaves checkout
			// to change PayPal, and Cancel keeps the current method.
			if (_paypalEmail.IsEmail())
			{
				_servicesContainer.Config.Checkout_IsPaypalMethod = true;
				_page.IsPaypalMethod = true;
				return;
			}

			if (await _alertService.DisplayAlert(null, "PayPal email has not been confirmed, go to the website for confirmation", "Confirm", "Cancel"))
			{
				_state.CompleteWithChangePaypal();
			}
		}

		internal void ChangePaypalEmail()
		{
			_state.CompleteWithChangePaypal();
		}

		internal void Back()
		{
			_state.CompleteWithBack();
		}

		/// <summary>
		/// Any failure in the checks, product building or submit is logged, tracked as unsuccessful
		/// and shown in a Submit alert; the cart and bonus are kept, so the user can retry.
		/// </summary>
		internal async void SellBooks()
		{
			//check if agreed
			if (!_page.IsAgreed)
			{
				return;
			}

			using var _ = LoadingUsing();
			try
			{
				await Task.Delay(1);
				//check minimum
				var min = await MisalioApi.MinTotal(_checkoutParams.User.country);
				var total = await _cart.GetTotalOffer(_bookInfoService);
				// Example: with a minimum of 10 and an offer of 8.5, the message reads "Order
				// minimum total is $10.00".
				if (total < min)
				{
					throw new Exception("Order minimum total is $" + min.ToString("0.00"));
				}

				//check paypal email
				if (_page.IsPaypalMethod && !_paypalEmail.IsEmail())
				{
					throw new Exception("PayPal email is incorrect");
				}

				//prepare products
				var products = new List<SubmitRequest.Product>();
				foreach (var item in _cart.Items)
				{
					// Index i of the split becomes the product level, so a split of [2, 1] yields
					// two products: level 0 with qty 2 and level 1 with qty 1.
					var quantities = await _bookInfoService.SplitByLevelsAsync(item.ISBN13.Value, item.Quantity, item.FirstInCart);
					for (int i = 0; i < quantities.Count; i++)
					{
						var product = new SubmitRequest.Product()
						{
							edition = MisalioApi.GetApiEdition(item.Edition),
							condition = MisalioApi.GetApiCondition(item.Condition),
							level = i,
							isbn13 = item.ISBN13.Value.Value,
							qty = quantities[i]
						};
						products.Add(product);
					}
				}

				//complete
				var session = _checkoutParams.Session;
				//update bonus
				var (success, message) = await UpdateOfferAndBonusAsync(_servicesContainer.Config.SharedBonusCode);
				// The bonus is rechecked right before submitting; if that fails, _bonus is null
				// and the order goes out at the plain offer after the alert.
				if (!success)
				{
					await _alertService.DisplayAlert("Bonus code", message, "OK");
				}
				var orderOffer = _totalOfferWithBonus;

				//submit
				var res = await MisalioApi.Submit(new SubmitRequest()
				{
					bonusId = _bonus?.bonusId,
					paypalEmail = _paypalEmail,
					payType = _page.IsPaypalMethod ? "paypal" : "check",
					token = session.token,
					userId = session.userId,
					products = products
				}, _servicesContainer.Config.MarketRef);

				// After a successful submit, the shared code and the bonus are cleared and the
				// cart is emptied, so none of them carry into the next order.
				_servicesContainer.Config.SharedBonusCode = null;
				_bonus = null;
				_eventTracker.TrackEvent("SellBooks", "success", true);
				_cart.Clear();
				_state.CompleteWithOpenThankYou(new ThankYouParams(session, orderOffer, res.orderId));
			}
			catch (Exception exc)
			{
				CalroVioLoggerBuilder.Shared.Error(exc);
				_eventTracker.TrackEvent("SellBooks", "success", false);
				await _alertService.DisplayAlert("Submit", exc.Message, "OK");
			}
		}

		internal async Task<(bool isSuccess, string errorMessage)> UpdateOfferAndBonusAsync(string code)
		{
			// The plain offer is the fallback and stays in place when the code is empty or the
			// check throws.
			var orderTotal = await _cart.GetTotalOffer(_bookInfoService);
			_totalOfferWithBonus = orderTotal;
			try
			{
				// A null or empty code clears all bonus state; RemoveBonus relies on this path.
				if (string.IsNullOrEmpty(code))
				{
					_bonus = null;	
					_servicesContainer.Config.SharedBonusCode = null;
					_page.SetBonusCode(null);
					_page.OfferPrice = orderTotal.ToUsdStringWithCode();
					_page.BonusDescription = null;
					return (true, null);
				}

				using var _ = LoadingUsing();

				// The promo check receives the user id, the plain total and the summed quantity
				// across cart lines.
				var itemsCount = _cart.Items.Sum(it => it.Quantity);
				//use bonus
				_bonus = await MisalioApi.CheckPromo(code, _checkoutParams.Session.userId, orderTotal, itemsCount);
				_servicesContainer.Config.SharedBonusCode = code;
				_page.SetBonusCode(code);
				//update label text
				var bonusAmount = _bonus?.bonusAmount ?? 0;
				_totalOfferWithBonus = orderTotal + bonusAmount;
				_page.OfferPrice = _totalOfferWithBonus.ToUsdStringWithCode();
				// Example: an offer of 40 with a bonus of 4 shows 44 as the offer and "10% bonus
				// included" with the 4 amount beneath it.
				var percent = Math.Round(100 * bonusAmount / orderTotal);
				_page.BonusDescription = $"{percent:0}% bonus included\n({bonusAmount.ToUsdStringWithCode()})";
				return (true, null);
			}
			catch (Exception exc)
			{
				// Failure resets to the same no-bonus state as an empty code, but returns the
				// exception message for the caller to show.
				_bonus = null;
				_servicesContainer.Config.SharedBonusCode = null;
				_page.SetBonusCode(null);
				_page.OfferPrice = orderTotal.ToUsdStringWithCode();
				_page.BonusDescription = null;
				CalroVioLoggerBuilder.Shared.Error(exc);
				return (false, exc.Message);
			}
		}

		internal async void ApplyBonus()
		{
			_eventTracker.TrackEvent("ApplyCoupon");
			// Uses the code typed in the widget rather than the saved one; on success it becomes
			// the saved shared code.
			var (success, message) = await UpdateOfferAndBonusAsync(_page.EditableBonusCode);
			if (!success)
			{
				await _alertService.DisplayAlert("Bonus code", message, "OK");
			}
		}

		internal async void RemoveBonus()
		{
			_eventTracker.TrackEvent("RemoveCoupon");
			// A null code takes the clearing path, so no message is checked here.
			await UpdateOfferAndBonusAsync(null);
		}

		internal void ShowMore()
		{
			_eventTracker.TrackEvent("ShowMoreButtonPressed");
			// Hands the session to the order-details outcome; OpenSellingPolicy does the same for
			// terms.
			_state.CompleteWithOpenOrderDetails(_checkoutParams.Session);
		}

		internal void OpenSellingPolicy()
		{
			_eventTracker.TrackEvent("BookSellingPolicyPressed");
			_state.CompleteWithOpenTerms(_checkoutParams.Session);
		}
	}
}
