/*
 * Tests for single rules and error paths: out of film, full pockets, caption editing limits, album
 * paging and navigation, the corner mark, the photo folder and negative prices. Each test starts a
 * fresh session, drives it with text commands and checks screen text, pockets or saved files.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;
using Xunit;

/// <summary>The rules and error paths the jobs rest on, each once.</summary>
public class Rules : Play
{
    [Fact]
    public void Out_of_film_a_click_takes_nothing_and_says_so()
    {
        Start();
        Run("buy ic_camera", "hold ic_camera", "click", "screen");
        Assert.True(Shows("Out of film. The Gas-Marts and hardware stores sell film packs."));
        Assert.Empty(Pngs);
        Assert.Equal(0u, Has("ic_photo"));
    }

    [Fact]
    public void With_full_pockets_the_photo_is_still_saved()
    {
        Start();
        // The 30 corks leave no room in the pockets for the print, while the camera is already
        // loaded with one pack.
        Run("buy ic_camera", "buy ic_film 2", "hold ic_camera", "buy ic_cork 30", "click", "screen");
        Assert.True(Shows("Your pockets are full - the photo is still saved in your album."));
        Assert.Single(Pngs);
        Assert.Equal(0u, Has("ic_photo"));
    }

    [Fact]
    public void A_caption_has_at_most_26_characters_no_leading_or_double_space_and_Escape_cancels()
    {
        Start("AskForCaption = true");
        Shots(1);
        Run("key Space", "type ab  cd", "key Backspace", "type efghijklmnopqrstuvwxyz0123", "key Return");
        // The leading Space is dropped and the double space is merged, giving "ab cd"; Backspace
        // removes d, leaving "ab c" (4 characters); then only the 22 letters e to z fit before the
        // limit of 26, so the digits are lost.
        Assert.Equal("ab cefghijklmnopqrstuvwxyz", Captions[Path.GetFileName(Pngs[0])]);
        // A second shot, given a caption but cancelled with Escape, keeps its PNG but gets no
        // caption entry and no ink.
        Run("wait 2", "click", "type xyz", "key Escape");
        Assert.False(Shows("WRITE A CAPTION"));
        Assert.Equal(2, Pngs.Length);
        Assert.False(Captions.ContainsKey(Path.GetFileName(Pngs[1])));
        Assert.Equal(0, Ink(Pngs[1]));
    }

    [Fact]
    public void The_album_shows_8_a_page_and_opens_on_the_last()
    {
        Start();
        Seed(9);
        OpenAlbum();
        // 9 photos at 8 a page make 2 pages; the album opens on page 2, which holds the single
        // ninth photo.
        Assert.True(Shows("Page 2 of 2   -   9 photos"));
        Assert.Single(Thumbs);
        Run("press < Back");
        Assert.True(Shows("Page 1 of 2"));
        Assert.Equal(8, Thumbs.Length);
    }

    [Fact]
    public void Tab_and_Escape_step_back_from_a_photo_to_the_grid_to_closed()
    {
        Start();
        Seed(1);
        OpenAlbum();
        ClickAt(Thumbs[0].rect);
        Assert.True(Shows("Write a caption"));
        Run("key Tab");
        Assert.True(Shows("Page 1 of 1"));
        Assert.False(Shows("Write a caption"));
        Run("key Escape", "screen");
        Assert.False(Shows("PHOTO ALBUM"));
        // Closing the album also hides the cursor again.
        Assert.False(Cursor.visible);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void The_mark_is_in_the_bottom_right_corner_only_when_on(bool on)
    {
        Start("EldeLioMark = " + (on ? "true" : "false"));
        Shots(1);
        // The checked region runs from x 600 to the right edge at 1056 and from y 1230 to the
        // bottom at 1284 of the 1056x1284 photo.
        Assert.Equal(on, Dark(Pngs[0], 600, 1056, 1230, 1284) > 0);
    }

    [Fact]
    public void Photos_go_to_the_PhotoFolder_set_in_the_cfg()
    {
        // A unique temp folder whose last part has a space in it; the finally block deletes the
        // folder holding Photos with everything under it.
        Start(folder: Path.Combine(Path.GetTempPath(), "ictest_" + System.Guid.NewGuid().ToString("N"), "my photos"));
        try
        {
            Assert.Contains("Photos save to " + Photos, S.Started);
            Shots(1);
            Assert.Single(Pngs);
        }
        finally { Directory.Delete(Path.GetDirectoryName(Photos), true); }
    }

    [Fact]
    public void A_negative_PriceMultiplier_lists_the_items_free()
    {
        Start("PriceMultiplier = -2");
        var prices = ShopInterface.AllShops.SelectMany(s => s.Listings).Select(l => l.Price).ToList();
        Assert.Equal(12, prices.Count);
        // A negative multiplier lists all 12 items at 0 rather than at a negative price.
        Assert.All(prices, p => Assert.Equal(0f, p));
    }
}
