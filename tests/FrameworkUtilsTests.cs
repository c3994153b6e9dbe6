using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Utils;
using Xunit;
using FittingSide = ProFit.Framework.Components.FittingSide;
using RICReceiverType = PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Tests.FrameworkUtils
{
    /// <summary>
    /// The conversions between the application's fitting sides and receiver types and the virtual
    /// fitting's, which the fitting uses whenever it hands a side or a receiver on.
    /// </summary>
    public class NGConvertUtilsTests
    {
        [Fact]
        public void SidesOfAFittingAreWalkedLeftThenRightAndOnlyMonauralSidesConvert()
        {
            Assert.Equal(new[] { Side.Left, Side.Right }, FittingSide.Binaural.GetDormerex2SingleSideIterator().ToArray());
            Assert.Equal(new[] { Side.Right }, FittingSide.Right.GetDormerex2SingleSideIterator().ToArray());
            Assert.Empty(FittingSide.None.GetDormerex2SingleSideIterator());
            Assert.Empty(FittingSide.Undefined.GetDormerex2SingleSideIterator());

            Assert.Equal(Side.Left, FittingSide.Left.ToPrinozo());
            Assert.Equal(Side.Unknown, FittingSide.Binaural.ToPrinozo());
        }

        [Fact]
        public void ACustomReceiverIsHealthableOnlyWhenFlaggedAndConvertsBackAsHealthable()
        {
            Assert.Equal(RicReceiverType.CustomHealthable, RICReceiverType.CustomReceiver.ToPrinozo(true));
            Assert.Equal(RicReceiverType.CustomAP, RICReceiverType.CustomReceiver.ToPrinozo(false));
            Assert.Equal(RicReceiverType.StockWithMic, RICReceiverType.StockWithMicReceiver.ToPrinozo(false));
            Assert.Equal(RicReceiverType.Unknown, RICReceiverType.Unknown.ToPrinozo(true));

            Assert.Equal(RICReceiverType.CustomHealthableReceiver, RicReceiverType.CustomHealthable.ToCommon());
            Assert.Equal(RICReceiverType.Unknown, RicReceiverType.Unknown.ToCommon());
            Assert.Throws<InvalidOperationException>(() => ((RICReceiverType)16).ToPrinozo(false));
        }
    }

    /// <summary>
    /// Whether an update path's kind drops the device connection, which the update flow reads to
    /// know that it must reconnect.
    /// </summary>
    public class UpdateTypeExtensionsTests
    {
        [Fact]
        public void OnlyAnUpdateThatIncludesFirmwareDisposesTheDeviceConnection()
        {
            Assert.True(UpdateTypes.Firmware.DisposesDeviceConnection());
            Assert.True(UpdateTypes.ProductAndFirmware.DisposesDeviceConnection());
            Assert.False((UpdateTypes.Product | UpdateTypes.Tier).DisposesDeviceConnection());
            Assert.False(UpdateTypes.None.DisposesDeviceConnection());
        }
    }

    /// <summary>
    /// The voice language the user chooses is stored by its platform-neutral id, and the list of
    /// voice languages offered keeps one entry per id.
    /// </summary>
    public class VoiceLanguageDataTests
    {
        [Fact]
        public void AVoiceLanguageIsKnownByItsLanguageWithoutSpacesOrHyphensAndItsGender()
        {
            var usFemale = new VoiceLanguageData(new VoiceSet(40, "US English", () => null, "Female", VoicePhraseGeneration.Gen2));
            var sameVoiceInAnotherSet = new VoiceLanguageData(new VoiceSet(41, "US-English", () => null, "Female", VoicePhraseGeneration.Gen2));

            Assert.Equal("USEnglish_Female", usFemale.PlatformNeutralID);
            Assert.Single(new HashSet<VoiceLanguageData> { usFemale, sameVoiceInAnotherSet });
            Assert.NotEqual(VoiceLanguageData.None, usFemale);
            Assert.Equal("None", VoiceLanguageData.None.PlatformNeutralID);
        }
    }

    /// <summary>
    /// A copied rich link (the problem report's retrieval code with its description) is wrapped in
    /// the clipboard's HTML format, whose offsets count the UTF-8 bytes that the clipboard holds.
    /// </summary>
    public class HtmlUtilsTests
    {
        [Fact]
        public void TheHtmlFormatOffsetsCountTheBytesOfADescriptionWithAccents()
        {
            string cf = HtmlUtils.BuildCfHtml(HtmlUtils.BuildHtmlHyperlink("https://fittinglogfiles.example/code/AB12", "AB12", "H\u00f6rger\u00e4t pfeift", ": "));
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cf);
            int Offset(string name) => int.Parse(System.Text.RegularExpressions.Regex.Match(cf, name + @":(\d+)").Groups[1].Value);

            Assert.Equal("<!--EndFragment-->", System.Text.Encoding.UTF8.GetString(bytes, Offset("EndFragment"), "<!--EndFragment-->".Length));
            Assert.Equal(bytes.Length, Offset("EndHTML"));
        }
    }
}
