/*
 * Tests two settings-related classes. The registry tests round-trip user-scoped values through the
 * current user's registry under an application name unique to each run. They write and read with
 * separate provider instances, so only values that reached the registry can come back, and Dispose
 * removes that key tree. TweaksTests checks that live video previews are counted per type against
 * a limit.
 */
using System;
using System.Configuration;
using Microsoft.Win32;
using Xunit;
using ZaldaRex;
using ZaldaRex.Properties;

namespace ALE.Tests
{
    public class RegistrySettingsProviderTests : IDisposable
    {
        readonly string _Application = "ALE.Tests." + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // Passing false means no exception is thrown if the key tree was never created.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\LANLETRA\\" + _Application, false);
        }

        static SettingsProperty UserSetting(string name, Type type, string defaultValue, SettingsSerializeAs serializeAs)
        {
            // No provider is attached and the property is writable. The last two false arguments
            // stop serialization and deserialization errors from throwing.
            SettingsProperty property = new SettingsProperty(name, type, null, false, defaultValue, serializeAs,
                new SettingsAttributeDictionary(), false, false);
            // This attribute entry marks the property as a per-user setting.
            property.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            return property;
        }

        RegistrySettingsProvider NewProvider()
        {
            RegistrySettingsProvider provider = new RegistrySettingsProvider();
            provider.Initialize(null, null);
            provider.ApplicationName = _Application;
            return provider;
        }

        [Fact]
        public void SavedValuesAreReadBackByANewInstanceAndUnsavedOnesGiveTheirDefault()
        {
            SettingsPropertyCollection properties = new SettingsPropertyCollection();
            properties.Add(UserSetting("HideMusicLength", typeof(int), "30", SettingsSerializeAs.String));
            properties.Add(UserSetting("U", typeof(byte[]), null, SettingsSerializeAs.Binary));
            properties.Add(UserSetting("AutoOrbLogin", typeof(bool), "False", SettingsSerializeAs.String));

            SettingsPropertyValueCollection values = NewProvider().GetPropertyValues(null, properties);
            values["HideMusicLength"].PropertyValue = 45;
            values["U"].PropertyValue = new byte[] { 1, 2, 3 };
            NewProvider().SetPropertyValues(null, values);

            // This fresh provider has no values in memory, so 45 and the bytes can only come from
            // what SetPropertyValues stored.
            SettingsPropertyValueCollection read = NewProvider().GetPropertyValues(null, properties);
            Assert.Equal(45, read["HideMusicLength"].PropertyValue);
            Assert.Equal(new byte[] { 1, 2, 3 }, read["U"].PropertyValue);
            // AutoOrbLogin is never assigned, so it reads back as its default string "False"
            // converted to bool.
            Assert.Equal(false, read["AutoOrbLogin"].PropertyValue);
        }
    }

    public class TweaksTests
    {
        [Fact]
        public void LivePreviewsAreCountedPerTypeUpToWhatTheMachineAllows()
        {
            // No performance scores can be read here, so one SD preview may play and no HD one.
            Tweaks tweaks = new Tweaks();

            Assert.True(tweaks.CanPlayVideo(VideoType.SD, false));
            tweaks.AddVideo(VideoType.SD);
            Assert.False(tweaks.CanPlayVideo(VideoType.SD, false));
            Assert.False(tweaks.CanPlayVideo(VideoType.HD, false));

            // Clearing the usage resets the count, so the one SD preview allowed can play again.
            tweaks.ClearVideoPlayUsage();
            Assert.True(tweaks.CanPlayVideo(VideoType.SD, false));
        }
    }
}
