using System;
using System.IO;
using System.Text.RegularExpressions;
using BraneNix.Lib.Client;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Rules of the app's own helpers that the jobs rest on.
    /// </summary>
    [Collection("Device")]
    public class AppRuleTests
    {
        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("Passw0rd!", true)]
        [InlineData("pass word", false)]
        [InlineData("ｐａｓｓ", false)]
        [InlineData("パスワード1", false)]
        public void OneByteCharactersOnly(string Text, bool Expected)
        {
            Assert.Equal(Expected, DeviceUtil.isOneByteChar(Text));
        }

        [Theory]
        [InlineData("abcdef1!", true)]
        [InlineData("abcdefg1", false)]
        [InlineData("abcdefg!", false)]
        [InlineData("ABCDEF1!", false)]
        [InlineData("abc1!", false)]
        public void PasswordRule(string Password, bool Expected)
        {
            Assert.Equal(Expected, Regex.IsMatch(Password, Config.PasswordRegex));
        }

        [Theory]
        [InlineData("hunter_1@mail.example.jp", true)]
        [InlineData("hunter@", false)]
        [InlineData("hunter.example.jp", false)]
        public void EmailRule(string Email, bool Expected)
        {
            Assert.Equal(Expected, Regex.IsMatch(Email, Config.EmailRegex));
        }

        [Fact]
        public void PickedPhotoKeepsItsExifTimeAndPlaceAndGetsItsSizes()
        {
            var dir = TestFolder.New();
            var src = Path.Combine(dir, "shot.jpg");
            using (var image = new Image<Rgba32>(64, 48))
            {
                var exif = new ExifProfile();
                exif.SetValue(ExifTag.DateTimeDigitized, "2026:05:01 09:30:00");
                exif.SetValue(ExifTag.GPSLatitudeRef, "N");
                exif.SetValue(ExifTag.GPSLatitude, new[] { new Rational(35, 1), new Rational(30, 1), new Rational(36, 1) });
                exif.SetValue(ExifTag.GPSLongitudeRef, "W");
                exif.SetValue(ExifTag.GPSLongitude, new[] { new Rational(138, 1), new Rational(45, 1), new Rational(0, 1) });
                image.Metadata.ExifProfile = exif;
                image.SaveAsJpeg(src);
            }
            var userId = Guid.NewGuid();
            var photoId = Guid.NewGuid();
            Console.SetIn(new StringReader(src + Environment.NewLine));

            var info = PhotoUtil.TakePhotoPick(userId, photoId, null, Acr.UserDialogs.UserDialogs.Instance).Result;

            Assert.Equal(new DateTime(2026, 5, 1, 9, 30, 0), info.Timestamp);
            Assert.Equal(35.51, info.Position.Lat, 6);
            Assert.Equal(-138.75, info.Position.Lng, 6);
            var images = new ImageManager(Config.UserFilePath(userId));
            foreach (var size in new[] { PhotoSize.Raw, PhotoSize.L, PhotoSize.M, PhotoSize.S })
            {
                Assert.True(images.PhotoFileInfo(photoId, size).Exists, size.ToString());
            }
        }
    }
}
