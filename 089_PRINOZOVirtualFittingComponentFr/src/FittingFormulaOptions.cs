/*
 * Keeps a set of fitting-formula settings whose thresholds and hearing-loss transform are
 * resampled onto one shared frequency grid, and raises change events when a setting actually
 * changes. Each property setter except the one for DSLv5InputSpectrumDefinition raises
 * DslioTargetChanged. The two real-ear type setters also raise their own type event, and the two
 * real-ear spectrum setters also raise a global ModelChanged. Serialize validates the settings and
 * flattens them into a FittingFormulaOptionsEntityV2 of plain lists. Deserialize rebuilds them
 * from one, setting the grid first because the threshold and transform setters interpolate onto
 * it. The stream overloads wrap both with a serializer looked up per strategy type in an
 * application cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using YAXLib;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Setters compare with != and do nothing when the value is unchanged, so assigning an equal
    /// value raises no event; AudiometryType is the one setter that still records something on an
    /// equal value.
    /// </summary>
    public class FittingFormulaOptions : IFittingFormulaOptions, ISerializable, IModelChangeNotifier
    {
        /// <summary>
        /// Null until DefaultNormalizedHearingLossToEstimatedHearingLossTransform is first read.
        /// </summary>
        private Spectrum _defaultNormalizedHearingLossToEstimatedHearingLossTransform;

        private Spectrum _normalizedHearingLossToEstimatedHearingLossTransform;

        private RealEarCouplerDifferenceType _realEarCouplerDifferenceType;

        private Spectrum _realEarCouplerDifference;

        private RealEarUnaidedGainType _realEarUnaidedGainType;

        private Spectrum _realEarUnaidedGain;

        private PatientType _patientType;

        /// <summary>
        /// Set by any AudiometryType assignment, including one equal to the current value; the
        /// constructor writes _audiometryType directly, so a new instance starts with this false.
        /// </summary>
        private bool _isAudiometryTypeInitialized;

        private AudiometryType _audiometryType;

        private Spectrum _thresholds;

        private bool _isAuditoryBrainstemResponseEnabled;

        private AuditoryBrainstemResponseType _auditoryBrainstemResponseType;

        public event EventHandler RealEarCouplerDifferenceTypeChanged;

        public event EventHandler RealEarUnaidedGainTypeChanged;

        /// <summary>
        /// Raised by every property setter except DSLv5InputSpectrumDefinition's, so a listener
        /// that depends on any of these inputs hears about each real change.
        /// </summary>
        public event EventHandler DslioTargetChanged;

        /// <summary>
        /// Raised only by the RealEarCouplerDifference and RealEarUnaidedGain setters, and always
        /// with MecoModelInputSource.Global.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public Spectrum DefaultNormalizedHearingLossToEstimatedHearingLossTransform
        {
            get
            {
                // The 21 fixed levels are paired with 21 fixed frequencies from 200 to 8000 Hz and
                // then interpolated onto DSLv5InputSpectrumDefinition; with the constructor's
                // default grid the result has ten levels at 250 to 8000 Hz. The field is passed by
                // ref so the built spectrum is kept there, and it stays on whatever grid was
                // current at that first read.
                return ThreadSafe.LazyInit(ref _defaultNormalizedHearingLossToEstimatedHearingLossTransform, () =>
                    new Spectrum(new double[] {30, 30, 26.67, 23.32, 20, 18.29, 17, 16.55, 15, 13.35, 12, 11.55, 10, 8.35, 7, 6.66, 5, 5, 5, 5, 5},
                        new SpectrumDefinition(new [] {200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000})
                    ).AdaptWithInterpolation(
                        DSLv5InputSpectrumDefinition));
            }
        }

        public Spectrum NormalizedHearingLossToEstimatedHearingLossTransform
        {
            get { return _normalizedHearingLossToEstimatedHearingLossTransform; }
            set
            {
                if (value != _normalizedHearingLossToEstimatedHearingLossTransform)
                {
                    // The value is passed through ThrowIfNull with the property name before
                    // interpolation, and the field keeps what AdaptWithInterpolation returns
                    // rather than the assigned object itself.
                    _normalizedHearingLossToEstimatedHearingLossTransform = value.ThrowIfNull("NormalizedHearingLossToEstimatedHearingLossTransform")
                        .AdaptWithInterpolation(DSLv5InputSpectrumDefinition);
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Shared frequency grid for Thresholds and the hearing-loss transform; as a plain
        /// auto-property, replacing it raises no event and leaves already stored spectra on the old
        /// grid.
        /// </summary>
        public SpectrumDefinition DSLv5InputSpectrumDefinition { get; set; }

        public RealEarCouplerDifferenceType RealEarCouplerDifferenceType
        {
            get { return _realEarCouplerDifferenceType; }
            set
            {
                if (value != _realEarCouplerDifferenceType)
                {
                    _realEarCouplerDifferenceType = value;
                    // The type event fires before DslioTargetChanged, so handlers of the type
                    // event run first.
                    RealEarCouplerDifferenceTypeChanged?.Invoke(this, new EventArgs());
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public Spectrum RealEarCouplerDifference
        {
            get { return _realEarCouplerDifference; }
            set
            {
                if (value != _realEarCouplerDifference)
                {
                    _realEarCouplerDifference = value;
                    // Marked as a global model change, since the correction applies to every
                    // preset; the type setter does not raise ModelChanged.
                    ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public RealEarUnaidedGainType RealEarUnaidedGainType
        {
            get { return _realEarUnaidedGainType; }
            set
            {
                if (value != _realEarUnaidedGainType)
                {
                    _realEarUnaidedGainType = value;
                    RealEarUnaidedGainTypeChanged?.Invoke(this, new EventArgs());
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public Spectrum RealEarUnaidedGain
        {
            get { return _realEarUnaidedGain; }
            set
            {
                if (value != _realEarUnaidedGain)
                {
                    // Stored on its own frequencies, like RealEarCouplerDifference, and also
                    // raises a global ModelChanged.
                    _realEarUnaidedGain = value;
                    ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public PatientType PatientType
        {
            get { return _patientType; }
            set
            {
                if (value != _patientType)
                {
                    _patientType = value;
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Indicates whether AudiometryType has been set explicitly,
        /// since it otherwise defaults to InsertHeadphone.
        /// </summary>
        public bool IsAudiometryTypeInitialized
        {
            get
            {
                return _isAudiometryTypeInitialized;
            }
        }

        public AudiometryType AudiometryType
        {
            get { return _audiometryType; }
            set
            {
                // Marked before the equality check, so even assigning the default InsertHeadphone
                // flags the type as explicitly chosen, although no event fires in that case.
                _isAudiometryTypeInitialized = true;
                if (value != _audiometryType)
                {
                    _audiometryType = value;
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public Spectrum Thresholds
        {
            get { return _thresholds; }
            set
            {
                if (value != _thresholds)
                {
                    // Unlike the transform setter, null is accepted and stored as null; a non-null
                    // spectrum is interpolated onto the grid as it stands at assignment time.
                    _thresholds = value?.AdaptWithInterpolation(DSLv5InputSpectrumDefinition);
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public bool IsAuditoryBrainstemResponseEnabled
        {
            get { return _isAuditoryBrainstemResponseEnabled; }
            set
            {
                if (value != _isAuditoryBrainstemResponseEnabled)
                {
                    _isAuditoryBrainstemResponseEnabled = value;
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public AuditoryBrainstemResponseType AuditoryBrainstemResponseType
        {
            get { return _auditoryBrainstemResponseType; }
            set
            {
                if (value != _auditoryBrainstemResponseType)
                {
                    _auditoryBrainstemResponseType = value;
                    DslioTargetChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Read only by GetSerializer, so the stream-based Serialize and Deserialize rely on it
        /// having been set; the constructor does not assign it.
        /// </summary>
        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;

        /// <summary>
        /// When not null, this list is handed to the serialization strategy in place of the V2 and
        /// V1 entity types.
        /// </summary>
        private readonly IEnumerable<Type> _serializableTypesOverride;

        /// <summary>
        /// Defaults go through the setters and are compared against the field defaults; no handler
        /// can be attached yet, so any events raised here reach no one.
        /// </summary>
        public FittingFormulaOptions(SpectrumDefinition spectrumDefinitionOverride = null,
            IEnumerable<Type> serializableTypesOverride = null)
        {
            _serializableTypesOverride = serializableTypesOverride;
            // Must come before the transform assignment below, because that setter resamples onto
            // this grid.
            DSLv5InputSpectrumDefinition = spectrumDefinitionOverride ?? new SpectrumDefinition(new [] {250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000});
            RealEarCouplerDifferenceType = RealEarCouplerDifferenceType.Average;
            RealEarUnaidedGainType = RealEarUnaidedGainType.Average;
            IsAuditoryBrainstemResponseEnabled = false;
            PatientType = PatientType.Adult;
            AuditoryBrainstemResponseType = AuditoryBrainstemResponseType.NormalizedHearingLoss;
            // With the default grid, this stores the 21-point default transform resampled to ten
            // points.
            NormalizedHearingLossToEstimatedHearingLossTransform = DefaultNormalizedHearingLossToEstimatedHearingLossTransform;
            // Written to the field rather than the property, so IsAudiometryTypeInitialized stays
            // false until a caller assigns AudiometryType.
            _audiometryType = AudiometryType.InsertHeadphone;
        }

        /// <summary>
        /// Any non-Off real-ear type whose spectrum is null or empty falls back to Average, while
        /// Off is kept even with no data. For example, a non-Off, non-Average coupler type with a
        /// null RealEarCouplerDifference becomes Average. The change goes through the type setter,
        /// so Validate can raise the type event and DslioTargetChanged.
        /// </summary>
        public void Validate()
        {
            if (RealEarCouplerDifferenceType != RealEarCouplerDifferenceType.Off)
            {
                if (RealEarCouplerDifference == null || !RealEarCouplerDifference.Any())
                {
                    RealEarCouplerDifferenceType = RealEarCouplerDifferenceType.Average;
                }
            }
            if (RealEarUnaidedGainType != RealEarUnaidedGainType.Off)
            {
                if (RealEarUnaidedGain == null || !RealEarUnaidedGain.Any())
                {
                    RealEarUnaidedGainType = RealEarUnaidedGainType.Average;
                }
            }
        }

        public FittingFormulaOptionsEntityV2 Serialize()
        {
            // Runs first so that a non-Off real-ear type with no data is written as Average.
            Validate();
            // Used when Thresholds is null: one zero per grid frequency (ten with the default
            // grid), so Deserialize can pair it with Frequencies at matching length.
            var zeroes = Enumerable.Repeat(0d, DSLv5InputSpectrumDefinition.Count).AsList();
            // Real-ear levels and frequencies go into separate lists and stay null when the
            // spectrum is null; the transform is read without a null check, since the constructor
            // sets it and its setter passes values through ThrowIfNull.
            return new FittingFormulaOptionsEntityV2
            {
                AudiometryType = AudiometryType,
                AuditoryBrainstemResponseType = AuditoryBrainstemResponseType,
                IsAirBoneResponseEnabled = IsAuditoryBrainstemResponseEnabled, //Old name, but actually corrisponds to whether is ABR enabled
                PatientType = PatientType,
                RealEarCouplerDifferenceType = RealEarCouplerDifferenceType,
                Frequencies = DSLv5InputSpectrumDefinition.Frequencies.AsList(),
                RealEarCouplerDifference = RealEarCouplerDifference?.Levels?.AsList(),
                RealEarCouplerDifferenceFrequencies = RealEarCouplerDifference?.Frequencies?.AsList(),
                RealEarUnaidedGain = RealEarUnaidedGain?.Levels?.AsList(),
                RealEarUnaidedGainFrequencies = RealEarUnaidedGain?.Frequencies?.AsList(),
                RealEarUnaidedGainType = RealEarUnaidedGainType,
                Thresholds = Thresholds?.Levels?.AsList() ?? zeroes,
                NormalizedHearingLossToEstimatedHearingLossTransformLevelsIndBSPL =
                    NormalizedHearingLossToEstimatedHearingLossTransform.Levels.AsList(),
                NormalizedHearingLossToEstimatedHearingLossTransformFrequenciesHz =
                    NormalizedHearingLossToEstimatedHearingLossTransform.Frequencies.AsList()
            };
        }

        /// <summary>
        /// Restores state through the property setters, so each changed value raises its usual
        /// events; a null entity leaves the object untouched.
        /// </summary>
        public void Deserialize(FittingFormulaOptionsEntityV2 entity)
        {
            if (entity == null)
            {
                return;
            }


            // Set first because the Thresholds and transform setters below resample onto this
            // grid.
            DSLv5InputSpectrumDefinition = new SpectrumDefinition(entity.Frequencies);
            // Goes through the setter, so a loaded object reports IsAudiometryTypeInitialized as
            // true.
            AudiometryType = entity.AudiometryType;
            AuditoryBrainstemResponseType = entity.AuditoryBrainstemResponseType;
            IsAuditoryBrainstemResponseEnabled = entity.IsAirBoneResponseEnabled; //Old name, but actually corrisponds to whether is ABR enabled
            PatientType = entity.PatientType;
            // A correction is rebuilt only when both its frequency list and its levels are
            // non-empty; otherwise it becomes null and its type is forced to Average unless it is Off.
            var realEarCouplerDifferenceDefinition = entity.RealEarCouplerDifferenceFrequencies != null && entity.RealEarCouplerDifferenceFrequencies.Any() ? new SpectrumDefinition(entity.RealEarCouplerDifferenceFrequencies) : (SpectrumDefinition)null;
            RealEarCouplerDifference = realEarCouplerDifferenceDefinition != null && entity.RealEarCouplerDifference != null && entity.RealEarCouplerDifference.Any() ? new Spectrum(entity.RealEarCouplerDifference, realEarCouplerDifferenceDefinition) : (Spectrum)null;
            // Assigning the spectrum before its type means ModelChanged from the spectrum setter
            // fires before the type event.
            RealEarCouplerDifferenceType = RealEarCouplerDifference == null && entity.RealEarCouplerDifferenceType != RealEarCouplerDifferenceType.Off ? RealEarCouplerDifferenceType.Average : entity.RealEarCouplerDifferenceType;
            var realEarUnaidedGainDefinition = entity.RealEarUnaidedGainFrequencies != null && entity.RealEarUnaidedGainFrequencies.Any() ? new SpectrumDefinition(entity.RealEarUnaidedGainFrequencies) : (SpectrumDefinition)null;
            RealEarUnaidedGain = realEarUnaidedGainDefinition != null && entity.RealEarUnaidedGain != null && entity.RealEarUnaidedGain.Any() ? new Spectrum(entity.RealEarUnaidedGain, realEarUnaidedGainDefinition) : (Spectrum)null;
            RealEarUnaidedGainType = RealEarUnaidedGain == null && entity.RealEarUnaidedGainType != RealEarUnaidedGainType.Off ? RealEarUnaidedGainType.Average : entity.RealEarUnaidedGainType;
            // Entity thresholds are paired with the entity grid and then resampled by the setter
            // onto that same grid; because Serialize writes zeros for missing thresholds, an
            // entity it produced has one level per frequency.
            Thresholds = new Spectrum(entity.Thresholds, DSLv5InputSpectrumDefinition);
            // Built on its own stored frequencies and then resampled by the setter onto the grid
            // just loaded; entities upgraded by FittingFormulaOptionsEntityV1.GetNextVersionEntity
            // carry the default transform here.
            NormalizedHearingLossToEstimatedHearingLossTransform = new Spectrum(entity.NormalizedHearingLossToEstimatedHearingLossTransformLevelsIndBSPL, new SpectrumDefinition(entity.NormalizedHearingLossToEstimatedHearingLossTransformFrequenciesHz));
        }

        /// <summary>
        /// A null spectrum prints as its label with nothing after it; spectra that are present are
        /// passed the "f3" format string.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("AudiometryType " + AudiometryType.ToString());
            sb.AppendLine("Auditory Brainstem Response Type " + AuditoryBrainstemResponseType.ToString());
            sb.AppendLine("Is Auditory Brainstem Enabled " + IsAuditoryBrainstemResponseEnabled.ToString());
            sb.AppendLine("Patient Type " + PatientType.ToString());
            sb.AppendLine("Real Ear Coupler Difference Type " + RealEarCouplerDifferenceType.ToString());
            sb.AppendLine("Real Ear Coupler Difference " + RealEarCouplerDifference?.ToString("f3"));
            sb.AppendLine("Real Ear Unaided Gain Type " + RealEarUnaidedGainType.ToString());
            sb.AppendLine("Real Ear Unaided Gain " + RealEarUnaidedGain?.ToString("f3"));
            sb.AppendLine("Thresholds " + Thresholds?.ToString("f3"));
            sb.AppendLine("NormalizedHearingLossToEstimatedHearingLossTransform " + NormalizedHearingLossToEstimatedHearingLossTransform?.ToString("f3"));
            sb.AppendLine("DSLv5InputSpectrumDefinition " + string.Join(",", DSLv5InputSpectrumDefinition?.Frequencies));
            return sb.ToString();
        }

        /// <summary>
        /// Flattens through Serialize(), which runs Validate, then writes the entity with the
        /// serializer cached for this strategy's type.
        /// </summary>
        public void Serialize(Stream target, ISerializationStrategy serializationStrategy)
        {
            GetSerializer(serializationStrategy).Serialize(Serialize(), target);
        }

        /// <summary>
        /// If the serializer yields null, Deserialize(entity) returns early and the object stays
        /// unchanged.
        /// </summary>
        public void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
        {
            var entity = GetSerializer(serializationStrategy).Deserialize(source);
            Deserialize(entity);
        }

        /// <summary>
        /// Serializers are cached by strategy type, so two strategies of the same class share one
        /// serializer; the factory is used on a cache miss and passes either the override type list
        /// or the V2 and V1 entity types.
        /// </summary>
        private ISerializer<FittingFormulaOptionsEntityV2> GetSerializer(ISerializationStrategy serializationStrategy)
        {
            return _applicationCache
                .GetCache<Type, ISerializer<FittingFormulaOptionsEntityV2>>("FittingFormulaOptionsSerializers", 1)
                .AddOrGetExisting(serializationStrategy.GetType(),
                    () => serializationStrategy.GetSerializer<FittingFormulaOptionsEntityV2>(
                        _serializableTypesOverride ??
                        new Type[]
                            {typeof (FittingFormulaOptionsEntityV2), typeof (FittingFormulaOptionsEntityV1)}));
        }
    }
}
