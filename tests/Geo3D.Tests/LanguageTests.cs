/*
 * Reads every non-public static string property of Lang_EN and Lang_PL by reflection and requires
 * both to have the same keys, no empty text, and more than 80% of texts differing between them, so
 * that keys left untranslated in bulk are caught.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Geo3D.Tests
{
    public class LanguageTests
    {
        private static Dictionary<string, string> Texts(string typeName)
        {
            return typeof(Scene3D).Assembly.GetType(typeName, true)
                .GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string))
                .ToDictionary(p => p.Name, p => (string)p.GetValue(null));
        }

        [Fact]
        public void EveryKeyHasEnglishAndPolishText()
        {
            Dictionary<string, string> en = Texts("Geo3D.Lang_EN");
            Dictionary<string, string> pl = Texts("Geo3D.Lang_PL");

            Assert.NotEmpty(en);
            Assert.Equal(en.Keys.OrderBy(k => k), pl.Keys.OrderBy(k => k));
            Assert.All(en.Concat(pl), t => Assert.False(string.IsNullOrEmpty(t.Value), t.Key));
            Assert.True(en.Keys.Count(k => en[k] != pl[k]) > 0.8 * en.Count);
        }
    }
}
