/*
 * Checks that TypesFichier names a type from the leading bytes and ignores what those bytes spell,
 * so a file name's bytes give no type, and unknown or too-short content returns null.
 */
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Tests;

public class TypesFichierTests
{
	[Fact]
	public void Le_type_se_reconnait_au_contenu_jamais_au_nom()
	{
		var webpAnime = "RIFF\0\0\0\0WEBPVP8XANIM"u8.ToArray();
		Assert.Equal("image/png", TypesFichier.Type([137, 80, 78, 71, 13, 10]));
		Assert.Equal("image/webp", TypesFichier.Type(webpAnime));
		Assert.True(TypesFichier.EstAnime(webpAnime, "image/webp"));
		Assert.Equal("video/mp4", TypesFichier.Type([0, 0, 0, 32, .."ftypisom"u8]));
		Assert.True(TypesFichier.EstVideo("video/mp4"));
		Assert.Null(TypesFichier.Type("photo.png"u8.ToArray()));
		Assert.Null(TypesFichier.Type([137, 80]));
		// A null argument yields an empty extension rather than null.
		Assert.Equal("", TypesFichier.Extension(null));
	}
}
