using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Threading.Tasks;
using System.Xml;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Application.Main.MediaPlayer;
using Xunit;

namespace ProFit.Tests.CounselingTools
{
    /// <summary>
    /// The hearing-loss simulator's presets and sounds. The model's constructor reaches the running application
    /// (AppController.Instance, WPF) and its loader the configuration folder (AppPathManager, whose static set-up calls
    /// advapi32): the shipped preset file is read here through the readers the loader calls, in its steps.
    /// </summary>
    public class CounselingToolsTests
    {
        // The shipped AudiogramPresetData.xml, copied beside the program, gives every preset the simulator's lists name,
        // each with an air-conduction curve on both ears (the curves the simulator's effect and graph read).
        [Fact]
        public void TheShippedPresetFileGivesEveryPresetTheSimulatorListsWithBothEars()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(AppContext.BaseDirectory, "AudiogramPresetData.xml"));
            var presets = new Dictionary<AudiogramPresetType, Pair<IAudiogram>>();
            foreach (XmlNode node in doc.SelectNodes("//Preset"))
            {
                using var dataSet = new DataSet("FittingAudiogram");
                dataSet.ReadXml(new StringReader(node.InnerXml), XmlReadMode.ReadSchema);
                presets.Add((AudiogramPresetType)Enum.Parse(typeof(AudiogramPresetType), node.Attributes["Name"].Value),
                    AudiogramManager.DeserializeLegacyAudiogramData(dataSet.Tables[0]));
            }

            var listed = new[]
            {
                AudiogramPresetType.GradFlatMild, AudiogramPresetType.GradFlatModerate, AudiogramPresetType.GradFlatSevere,
                AudiogramPresetType.RisingMild, AudiogramPresetType.RisingModerate, AudiogramPresetType.RisingSevere,
                AudiogramPresetType.SteeplySlopingMild, AudiogramPresetType.SteeplySlopingModerate, AudiogramPresetType.SteeplySlopingSevere,
                AudiogramPresetType.Precip1500MildMod, AudiogramPresetType.Precip1500ModSev, AudiogramPresetType.Precip2000MildMod,
                AudiogramPresetType.Precip2000Severe, AudiogramPresetType.Notched, AudiogramPresetType.CookieBite,
            };
            Assert.Equal(listed.Length, presets.Count);
            foreach (var type in listed)
            {
                Assert.NotEmpty(presets[type].Right.AirConductionThresholds);
                Assert.NotEmpty(presets[type].Left.AirConductionThresholds);
            }
        }

        // A sound whose file is missing fails, and the mixer stays usable: Stop (and leaving the screen) still returns.
        [Fact]
        public void AMissingSoundFileLeavesTheMixerFreeForStop()
        {
            var player = new NAudioMediaPlayer(true);

            Assert.ThrowsAny<IOException>(() => player.AddMixedSound(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav")));

            Assert.True(Task.Run(player.StopPlayingMixedSounds).Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
