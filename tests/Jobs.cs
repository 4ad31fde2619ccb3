/*
 * Tests that play whole jobs of the camera mod, each in a fresh session started with the given
 * preference lines. They feed text commands such as buy, hold, look, click, type, key and wait.
 * They then check what the screen shows, what the pockets hold, the cfg on disk, and the saved PNG
 * files and their captions.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using StbImageSharp;
using UnityEngine;
using Xunit;

/// <summary>One test a job.</summary>
public class Jobs : Play
{
    [Fact]
    public void Loading_adds_settings_items_listings_and_the_note()
    {
        Start("PriceMultiplier = 2");
        // The notification is printed while the mod initialises and the game first loads, so it
        // shows up in the start output rather than in any command's output.
        Assert.Contains("[notification] Instant Camera: Instant Camera: cameras and film at the Gas-Marts", S.Started);
        // Saving the category first puts every entry on disk with its current value; the
        // multiplier comes back formatted as 2.0, not as the 2 that was given.
        MelonPreferences.GetCategory("InstantCamera").SaveToFile(false);
        var cfg = File.ReadAllText(Cfg);
        foreach (var e in new[] { "EldeLioMark = true", "AskForCaption = false", "PriceMultiplier = 2.0", "ShotsLeft = 0", "Filter = 0" })
            Assert.Contains(e, cfg);
        foreach (var id in new[] { "ic_camera", "ic_film", "ic_photo", "ic_cork", "ic_album" })
            Assert.NotNull(Registry.GetItem<ItemDefinition>(id));
        string[] gas = { "Gas-Mart (Central)", "Gas-Mart (West)" }, hw = { "Dan's Hardware", "Handy Hank's Hardware" };
        // Expected listings: all four shops sell the camera at 500 and film at 60, and the two
        // hardware stores also sell the cork at 120 and the album at 80, so 4×2 + 2×2 = 12
        // listings.
        var want = gas.Concat(hw).SelectMany(s => new[] { s + " ic_camera 500", s + " ic_film 60" })
            .Concat(hw.SelectMany(s => new[] { s + " ic_cork 120", s + " ic_album 80" }));
        var got = ShopInterface.AllShops.SelectMany(s => s.Listings.Select(l => $"{s.ShopName} {l.Item.ID} {l.Price}"));
        // Both sides are sorted, so only the set of shop, item and price lines counts, not the
        // order in which shops or listings appear.
        Assert.Equal(want.Order(), got.Order());
    }

    [Fact]
    public void Holding_the_camera_hints_no_film_loading_then_shots_left()
    {
        Start();
        Run("buy ic_camera", "hold ic_camera", "screen");
        Assert.True(Shows("[Click] Take photo    No film - Gas-Marts and hardware stores sell it"));
        Run("buy ic_film", "screen");
        // The frame after buying film shows the camera loading and the next frame shows the count,
        // so loading film spans at least one frame.
        Assert.True(Shows("[Click] Take photo    loading film"));
        Run("screen");
        Assert.True(Shows("[Click] Take photo    10 shots left"));
    }

    [Fact]
    public void An_empty_camera_takes_one_film_pack_for_10_shots()
    {
        Start();
        Run("buy ic_camera", "buy ic_film 2", "hold ic_camera", "screen");
        // Holding the camera while it is empty loads exactly one of the two packs, and the new
        // count is written to the cfg at once.
        Assert.Equal(1u, Has("ic_film"));
        Assert.Contains("ShotsLeft = 10", File.ReadAllText(Cfg));
    }

    [Fact]
    public void A_shot_saves_a_card_gives_a_print_and_uses_film()
    {
        Start();
        // "wait 2" runs 60 frames of 1/30 s, giving the shot time to finish and the print to
        // arrive.
        Run("buy ic_camera", "buy ic_film", "hold ic_camera", "look 0 0", "click", "wait 2");
        var png = Assert.Single(Pngs);
        Assert.Matches(@"^ic_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", Path.GetFileName(png));
        var img = ImageResult.FromMemory(File.ReadAllBytes(png), ColorComponents.RedGreenBlueAlpha);
        Assert.Equal((1056, 1284), (img.Width, img.Height));
        // Looking level: sky (blue over red) in the picture's top half, ground below it.
        bool Sky(int y) => img.Data[(y * 1056 + 528) * 4 + 2] > img.Data[(y * 1056 + 528) * 4];
        Assert.True(Sky(300) && !Sky(800));
        Assert.Equal(1u, Has("ic_photo"));
        Assert.True(Shows("9 shots left"));
    }

    [Fact]
    public void A_caption_typed_after_a_shot_is_written_on_it_with_Enter()
    {
        Start("AskForCaption = true");
        Shots(1);
        Assert.True(Shows("WRITE A CAPTION"));
        // The PNG is saved before a caption is given, so no ink is on it until Return writes the
        // text onto the same file.
        Assert.Equal(0, Ink(Pngs[0]));
        Run("type Sunset", "key Return");
        Assert.False(Shows("WRITE A CAPTION"));
        Assert.True(Ink(Pngs[0]) > 100);
        Assert.Equal("Sunset", Captions[Path.GetFileName(Pngs[0])]);
    }

    [Fact]
    public void A_print_hangs_on_the_wall_showing_the_last_shot_and_an_album_stands_on_the_table()
    {
        Start();
        Shots(2);
        // Looking level and clicking hangs the print on the wall; pitch 24 down and yaw 40 aims at
        // the table for the album.
        Run("hold ic_photo", "look 0 0", "click", "buy ic_album", "hold ic_album", "look 24 40", "click");
        Assert.Equal(Pngs[1], PrintShows());
        Assert.Equal(3f, GameObject.All.First(g => g.name == "ic_photo").transform.position.z, 2);
        var album = GameObject.All.First(g => g.name == "ic_album").transform.position;
        Assert.Equal(1f, album.y, 2);
        Assert.InRange(album.x, 0.4f, 1.6f);
        // Two shots gave two prints and one was hung, leaving one; the album that was placed
        // leaves none.
        Assert.Equal((1u, 0u), (Has("ic_photo"), Has("ic_album")));
    }

    [Fact]
    public void E_flips_a_hung_print_to_the_next_photo_round_to_the_first()
    {
        Start();
        Shots(2);
        Run("hold ic_photo", "look 0 0", "click", "key E");
        // With two shots, the hung print starts on the last one, so E moves past the end and round
        // to the first.
        Assert.Equal(Pngs[0], PrintShows());
    }

    [Fact]
    public void The_album_picks_the_next_print_and_keeps_a_caption()
    {
        Start();
        Shots(2);
        OpenAlbum();
        Assert.True(Shows("PHOTO ALBUM"));
        ClickAt(Thumbs[0].rect);
        Assert.True(Shows("No caption"));
        Run("press Use for my next print", "press Write a caption", "type Beach day", "key Return");
        Assert.True(Shows("\"Beach day\""));
        Assert.True(Shows("Next print shows this one"));
        Assert.Equal("Beach day", Captions[Path.GetFileName(Pngs[0])]);
        // The first Escape steps back from the photo to the grid and the second closes the album,
        // as the rules tests check, before the print is hung.
        Run("key Escape", "key Escape", "hold ic_photo", "look 0 0", "click");
        Assert.Equal(Pngs[0], PrintShows());
    }

    [Fact]
    public void Leaving_and_loading_again_relists_the_items_and_keeps_the_film()
    {
        Start("AskForCaption = true");
        Shots(1);
        var said = Run("load");
        Assert.Contains("[notification] Instant Camera:", said);
        // Reloading lists the same 12 items again without adding them twice; the film count
        // survives, 10 less one shot, and the caption prompt does not come back.
        Assert.Equal(12, ShopInterface.AllShops.Sum(s => s.Listings.Count));
        Run("buy ic_camera", "hold ic_camera");
        Assert.False(Shows("WRITE A CAPTION"));
        Assert.True(Shows("9 shots left"));
    }
}
