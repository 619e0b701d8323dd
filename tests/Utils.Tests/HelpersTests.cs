/*
 * Tests the small shared helpers: byte-size conversion, three-value min and max, path validation
 * messages, and runtime prerequisite detection over a fake registry reader. It also covers culture
 * lookup by English name, app id loading from the working directory, dependency-property
 * registration, and extensions for casting, collections, guards, reflection, events and logging.
 * The validation and prerequisite tests pin exact message strings and which registry key wins, so
 * changes there show up as failures here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Utils.Steam;
using Xunit;

namespace Utils.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void ByteSizesConvertToBinaryUnits()
        {
            // 1048576 is 1024 × 1024, so exactly one megabyte in binary units.
            Assert.Equal(1.0f, BytesSizeConverterHelper.BytesToMegabytesSingle(1048576));
            // 1992294 bytes is about 1.9 MB yet gives 1, so the integer form truncates rather than
            // rounds; 2047 bytes to kilobytes likewise gives 1.
            Assert.Equal(1u, BytesSizeConverterHelper.BytesToMegabytesUInt32(1992294));
            Assert.Equal(1.5f, BytesSizeConverterHelper.BytesToKilobytesSingle(1536));
            Assert.Equal(1u, BytesSizeConverterHelper.BytesToKilobytesUInt32(2047));
            // 1572864 is 1.5 × 1048576.
            Assert.Equal(1.5f, UnitConverter.Bytes.BytesToMegabytes(1572864));
            Assert.Equal(2.0f, UnitConverter.Bytes.BytesToKilobytes(2048));
        }

        [Fact]
        public void MathUtilsPickTheLargestAndSmallestOfThree()
        {
            // The integer arguments widen to double, so the expected values are doubles.
            Assert.Equal(3.0, MathUtils.Max(1, 3, 2));
            Assert.Equal(-1.0, MathUtils.Min(1, 3, -1));
        }

        [Fact]
        public void ValidationFunctionsExplainWhatIsWrongWithAPath()
        {
            using (var dir = new TempDirectory())
            {
                var file = dir.Write("f.txt", "f");
                var missing = Path.Combine(dir.Path, "missing");

                // An empty path gets its own message, with no prefix.
                Assert.Equal("Empty path is not valid", ValidationFunctions.ValidateAbsolutePath(""));
                // The prefix is put straight in front of the message.
                Assert.Equal("Path: Provided path is not absolute.", ValidationFunctions.ValidateAbsolutePath("relative", "Path: "));
                // An absolute path that does not exist still passes; the prefix only appears when
                // there is a message.
                Assert.Null(ValidationFunctions.ValidateAbsolutePath(missing, " "));
                Assert.Null(ValidationFunctions.ValidateDrive(dir.Path));

                // By default an empty directory string passes. Passing false makes it an error,
                // whose message ends with a space.
                Assert.Null(ValidationFunctions.ValidateAbsoluteDirectory(""));
                Assert.Equal("Empty directory is not valid. ", ValidationFunctions.ValidateAbsoluteDirectory("", false));
                Assert.Equal("Dir: Provided dir is not an absolute path.", ValidationFunctions.ValidateAbsoluteDirectory("relative", true, "Dir: "));
                // A missing absolute directory is rejected, unlike with ValidateAbsolutePath
                // above.
                Assert.Equal("Directory doesn't exist.", ValidationFunctions.ValidateAbsoluteDirectory(missing));
                Assert.Null(ValidationFunctions.ValidateAbsoluteDirectory(dir.Path));

                Assert.Null(ValidationFunctions.ValidateAbsoluteFile(file));
                Assert.Equal("Provided filename does not exists!", ValidationFunctions.ValidateAbsoluteFile(missing));
            }
        }

        /// <summary>
        /// Fake registry keyed by path + "@" + value name, where a missing entry reads as null.
        /// GetDword casts the stored object to int?, so DWORD values must be stored as boxed ints
        /// such as 1.
        /// </summary>
        private class RegistryValues : IRegistryReader
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public int? GetDword(string registryPath, string key)
            {
                object value;
                return Values.TryGetValue(registryPath + "@" + key, out value) ? (int?)value : null;
            }

            public string GetString(string registryPath, string key)
            {
                object value;
                return Values.TryGetValue(registryPath + "@" + key, out value) ? (string)value : null;
            }
        }

        [Fact]
        public void PrerequirementsFollowTheMainKeyThenTheDevDivKey()
        {
            var registry = new RegistryValues();
            var status = new PrerequirementsVerifier(registry).DetectPrerequirements();
            // With an empty registry nothing is installed and the overall check fails.
            Assert.False(status.VisualCRuntime2015_X64_Installed || status.VisualCRuntime2012_X86_Installed || status.IsVisualCRuntimeOk);

            // The 2015 x64 runtime exists only under its DevDiv key, and that is enough for it to
            // count as installed and flagged DevDiv.
            registry.Values[PrerequirementsVerifier.Vc14X64DevDivRegistryKeyPath + "@Install"] = 1;
            registry.Values[PrerequirementsVerifier.Vc14X64DevDivRegistryKeyPath + "@Version"] = "14.0.1";
            // The 12 x86 entry is set under both keys with different versions. The main key uses
            // the value name Installed; the DevDiv key uses Install.
            registry.Values[PrerequirementsVerifier.Vc12x86RegistryKeyPath + "@Installed"] = 1;
            registry.Values[PrerequirementsVerifier.Vc12x86RegistryKeyPath + "@Version"] = "12.0.2";
            registry.Values[PrerequirementsVerifier.Vc12X86DevDivRegistryKeyPath + "@Install"] = 1;
            registry.Values[PrerequirementsVerifier.Vc12X86DevDivRegistryKeyPath + "@Version"] = "12.0.1";
            status = new PrerequirementsVerifier(registry).DetectPrerequirements();
            Assert.True(status.VisualCRuntime2015_X64_Installed && status.IsVisualCRuntime2015_X64_IsDevDiv && status.IsVisualCRuntimeOk);
            Assert.Equal("14.0.1", status.VisualCRuntime2015_X64_Version);
            Assert.True(status.VisualCRuntime2013_X86_Installed);
            // IsDevDiv false and version 12.0.2 show that the main key wins over the DevDiv key's
            // 12.0.1.
            Assert.False(status.IsVisualCRuntime2013_X86_IsDevDiv);
            Assert.Equal("12.0.2", status.VisualCRuntime2013_X86_Version);
            Assert.False(status.VisualCRuntime2010_X86_Installed);

            Assert.Throws<ArgumentNullException>(() => new PrerequirementsVerifier(null));
        }

        [Fact]
        public void CultureComesFromItsEnglishDisplayName()
        {
            // Matching is by English display name and ignores case; an unknown name gives null.
            Assert.Equal("de-DE", Localization.GetSpecificCulture("German").Name);
            Assert.Equal("zh-Hans", Localization.GetSpecificCulture("chinese (simplified)").Name);
            Assert.Null(Localization.GetSpecificCulture("Klingon (Qo'noS)"));
        }

        [Fact]
        public void SteamAppIdComesFromTheWorkingDirectoryOrTheFallback()
        {
            // The working directory and the SteamAppId variable are process-wide. Both are saved
            // here and restored in finally so other tests are unaffected.
            var workingDirectory = Directory.GetCurrentDirectory();
            var variable = Environment.GetEnvironmentVariable("SteamAppId");
            using (var dir = new TempDirectory())
            {
                try
                {
                    Directory.SetCurrentDirectory(dir.Path);
                    // No steam_appid.txt exists yet, so the fallback 5 comes back; text that is
                    // not a number falls back as well.
                    Assert.Equal(5, new AppIdHelper().Load(5));
                    dir.Write("steam_appid.txt", "not a number");
                    Assert.Equal(5, new AppIdHelper().Load(5));
                    // The trailing newline is tolerated.
                    dir.Write("steam_appid.txt", "221100\n");
                    Assert.Equal(221100, new AppIdHelper().Load(5));

                    // Although 5 is passed, the variable becomes the file's 221100.
                    Helpers.ForceSteamAppId(5);
                    Assert.Equal("221100", Environment.GetEnvironmentVariable("SteamAppId"));
                }
                finally
                {
                    Directory.SetCurrentDirectory(workingDirectory);
                    Environment.SetEnvironmentVariable("SteamAppId", variable);
                }
            }
        }

        /// <summary>
        /// Exists only to serve as the owner type of the registered properties.
        /// </summary>
        private class Owner : DependencyObject
        {
        }

        [Fact]
        public void DependencyPropertiesRegisterWithNameTypeOwnerAndDefault()
        {
            // Each registration is checked for name, property type, owner type and default value.
            // The builder form also takes a change callback, which has to end up in the default
            // metadata.
            var plain = D.Register<int, Owner>("Count", 5);
            var built = DBuilder.Create<Owner>().Register<string>("Text", "x", (o, e) => { });

            Assert.Equal("Count", plain.Name);
            Assert.Equal(typeof(int), plain.PropertyType);
            Assert.Equal(typeof(Owner), plain.OwnerType);
            Assert.Equal(5, plain.DefaultMetadata.DefaultValue);
            Assert.Equal("Text", built.Name);
            Assert.Equal(typeof(string), built.PropertyType);
            Assert.Equal(typeof(Owner), built.OwnerType);
            Assert.Equal("x", built.DefaultMetadata.DefaultValue);
            Assert.NotNull(built.DefaultMetadata.PropertyChangedCallback);
        }

        /// <summary>
        /// Title starts null and Kept holds a value. After DefaultStringForStaticMembers, Title
        /// holds its own name and Kept is unchanged.
        /// </summary>
        public class Labels
        {
            public static string Title;
            public static string Kept = "kept";
        }

        /// <summary>
        /// An iterator, not a collection, so the non-generic Count has to walk it.
        /// </summary>
        private static IEnumerable<int> Lazy()
        {
            yield return 1;
            yield return 2;
        }

        [Fact]
        public void GeneralHelpersCastCollectGuardAndName()
        {
            object text = "text";
            // SCast throws on a failed cast; As returns null instead.
            Assert.Equal("text", text.SCast<string>());
            Assert.Throws<InvalidCastException>(() => text.SCast<Uri>());
            Assert.Null(text.As<Uri>());
            Assert.True(text.Is<string>());

            // The key selector throws for "!", and "a2" repeats key 'a'. The result keeps the
            // first value per key and leaves out the element whose selector threw.
            var dictionary = new[] { "a1", "a2", "b1", "!" }.ToDictionarySafe(s => s[0] == '!' ? throw new Exception() : s[0], s => s);
            Assert.Equal(new Dictionary<char, string> { { 'a', "a1" }, { 'b', "b1" } }, dictionary.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value));

            var list = new List<string> { "a", "b", "c", "d" };
            // RemoveAndFill moves the last item into the removed slot: removing "a" from a,b,c,d
            // gives d,b,c. "c" is then last and simply goes, leaving d,b, and a missing item
            // returns false.
            Assert.True(list.RemoveAndFill(s => s == "a"));
            Assert.Equal(new[] { "d", "b", "c" }, list);
            Assert.True(list.RemoveAndFill("c"));
            Assert.False(list.RemoveAndFill("z"));
            list.AddRange(new[] { "e", "f" });
            // e and f compare after d and are removed, leaving d,b; SetRange then replaces the
            // whole contents.
            list.RemoveWhere(s => s.CompareTo("d") > 0);
            Assert.Equal(new[] { "d", "b" }, list);
            list.SetRange(new[] { "g" });
            Assert.Equal(new[] { "g" }, list);
            Assert.False(list.IsEmpty());
            Assert.True(new List<int>().IsEmpty());
            // The casts select the non-generic Count extension.
            Assert.Equal(2, ((System.Collections.IEnumerable)Lazy()).Count());
            Assert.Equal(1, ((System.Collections.IEnumerable)list).Count());

            Assert.Throws<ArgumentNullException>(() => Guard.Argument.NotNull<string>(null, "arg"));
            Assert.Throws<ArgumentException>(() => Guard.Argument.StringIsNotNullOrWhitespace(" ", "arg"));
            Guard.Argument.StringIsNotNullOrWhitespace("x", "arg");

            Reflection.DefaultStringForStaticMembers<Labels>();
            Assert.Equal("Title", Labels.Title);
            Assert.Equal("kept", Labels.Kept);

            EventHandler<EventArgs<int>> handler = null;
            // Raising a null handler must not throw.
            handler.Raise(this, new EventArgs<int>(1));
            var received = 0;
            handler += (sender, e) => received = e.Parameter;
            handler.Raise(this, new EventArgs<int>(42));
            Assert.Equal(42, received);

            // The logger is named after the calling class's simple name.
            Assert.Equal("HelpersTests", LoggerUtils.CreateForCurrentClass().Logger.Name);
        }
    }
}
