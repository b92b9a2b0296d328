/*
 * Checks model and API helpers on their own: ISBN parsing and check digits, how a quantity splits
 * over price levels into an offer, and bonus codes checked by the test server.
 */
using Misalio;
using Misalio.Core.Services;
using Misalio.Model;
using Utils;

namespace Tests;

public class ServicesTests
{
    [Fact]
    public void IsbnParseChecksTheCheckDigit()
    {
        Assert.Equal("9781234567804", ISBN.Parse("978-1-234567-80-4").Value);
        Assert.Equal("155860832X", (string)ISBN.Parse("1-55860-832-x"));
        // Same digits as above with the check digit changed from 4 to 5.
        Assert.Throws<FormatException>(() => ISBN.Parse("9781234567805"));
        Assert.Throws<FormatException>(() => ISBN.Parse("1558608321"));
        Assert.Throws<FormatException>(() => ISBN.Parse("97812345678"));
        Assert.Throws<FormatException>(() => ISBN.Parse(""));
    }

    [Fact]
    public async Task QuantityIsSplitOverPriceLevelsForTheOffer()
    {
        await TestApi.StartAsync();
        var bookInfo = new BookInfoService();
        var item = new CartItem2 { ISBN13 = ISBN.Parse("9781234567804"), Quantity = 5 };
        Assert.Equal([2, 3], await bookInfo.SplitByLevelsAsync(item.ISBN13, 5, false));
        Assert.Equal([1], await bookInfo.SplitByLevelsAsync(item.ISBN13, 1, false));
        // Five copies split into 2 at 12.50 and 3 at 4.00, 37.00 in all; two copies of the second
        // book add 14.50.
        Assert.Equal(2 * 12.5 + 3 * 4.0, await CartUtils.GetPriceAsync(item, bookInfo));
        var cart = new Cart { Items = { item, new CartItem2 { ISBN13 = ISBN.Parse("9781234567811"), Quantity = 2 } } };
        Assert.Equal(37 + 2 * 7.25, await cart.GetTotalOffer(bookInfo));
    }

    [Fact]
    public async Task BonusCodeIsCheckedByTheServer()
    {
        await TestApi.StartAsync();
        var refused = await Assert.ThrowsAsync<Exception>(() => MisalioApi.CheckPromo("NOPE", "u1", 20, 2));
        Assert.Equal("Bonus code NOPE is not valid", refused.Message);
        var few = await Assert.ThrowsAsync<Exception>(() => MisalioApi.CheckPromo("BULK20", "u1", 20, 2));
        Assert.Equal("Bonus code BULK20 needs at least 5 books", few.Message);
        // The lowercase code is accepted, and the 2.5 bonus is 10% of the 25 passed.
        var bonus = await MisalioApi.CheckPromo("welcome10", "u1", 25, 2);
        Assert.Equal(("b-welcome", 2.5), (bonus.bonusId, bonus.bonusAmount));
    }
}
