// Stand-in for the .NET face of the NAL-NL3 prescription library (namespace NALNL3; outside code that can't be had and
// that no served package replaces). The inputs that only pass through (the user, the target levels, the audiometric
// thresholds of both ears, the devices) are held as they are given; generating the real-ear targets, which would compute
// a prescription, throws NotSupportedException saying the library is not available. Only the members that 011's
// NalNl3Service uses are here; the names of the result types are not given by any file.
using System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace NALNL3
{
    public enum Experience
    {
        Unknown
    }

    public enum Language
    {
        English
    }

    public class User
    {
        public User(DateTime birthDate, Gender gender, Experience experience, Language language)
        {
            BirthDate = birthDate;
            Gender = gender;
            Experience = experience;
            Language = language;
        }

        public DateTime BirthDate { get; }

        public Gender Gender { get; }

        public Experience Experience { get; }

        public Language Language { get; }
    }

    public class TargetParameters
    {
        public TargetParameters(double[] levels) => Levels = levels;

        public double[] Levels { get; }
    }

    public class AudiometricThresholds
    {
        public AudiometricThresholds(double[] airConductionFrequencies, double[] airConductionThresholds)
            : this(airConductionFrequencies, airConductionThresholds, null, null)
        {
        }

        public AudiometricThresholds(double[] airConductionFrequencies, double[] airConductionThresholds,
            double[] boneConductionFrequencies, double[] boneConductionThresholds)
        {
            AirConductionFrequencies = airConductionFrequencies;
            AirConductionThresholds = airConductionThresholds;
            BoneConductionFrequencies = boneConductionFrequencies;
            BoneConductionThresholds = boneConductionThresholds;
        }

        public double[] AirConductionFrequencies { get; }

        public double[] AirConductionThresholds { get; }

        public double[] BoneConductionFrequencies { get; }

        public double[] BoneConductionThresholds { get; }
    }

    public class AudiometricMeasures
    {
        public AudiometricMeasures(AudiometricThresholds left, AudiometricThresholds right)
        {
            Left = left;
            Right = right;
        }

        public AudiometricThresholds Left { get; }

        public AudiometricThresholds Right { get; }
    }

    /// <summary>
    /// What one ear is fitted with.
    /// </summary>
    public abstract class Device
    {
    }

    public class HearingAid : Device
    {
    }

    public class NoDevice : Device
    {
    }

    public class Devices
    {
        public Devices(Device left, Device right)
        {
            Left = left;
            Right = right;
        }

        public Device Left { get; }

        public Device Right { get; }
    }

    public class RealEarTargets
    {
        /// <summary>
        /// Insertion gains, one row per requested level and one column per frequency.
        /// </summary>
        public Array REIGValues { get; }

        public double[] Frequencies { get; }
    }

    public class RealEarTargetsResult
    {
        public RealEarTargets RealEarTargetsLeft { get; }
    }

    public static class NL3
    {
        public static RealEarTargetsResult GenerateRealEarTargets(User user, TargetParameters targetParameters,
            AudiometricMeasures audiometricMeasures, Devices devices) =>
            throw new NotSupportedException("The NAL-NL3 library is not available here: no NAL-NL3 prescription can be computed.");
    }
}
