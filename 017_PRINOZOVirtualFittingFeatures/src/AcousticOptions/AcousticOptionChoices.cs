/*
 * Holds one choice for each of six acoustic options as a record, so instances compare by value and
 * can be copied with changes through a with expression.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions
{
        public record AcousticOptionChoices
        {
                /// <summary>
                /// Assigns each argument to its matching property with no checks. The init
                /// accessors allow later changes only in initializers or with expressions.
                /// </summary>
                public AcousticOptionChoices(RicReceiverType ricReceiverType, BteConnector bteConnector, TubeSize tubeSize, Earpiece earpiece, Earbud earbud, ModelingVent modelingVent)
                {
                        RicReceiverType = ricReceiverType;
                        BteConnector = bteConnector;
                        TubeSize = tubeSize;
                        Earpiece = earpiece;
                        Earbud = earbud;
                        ModelingVent = modelingVent;
                }

                public RicReceiverType RicReceiverType { get; init; }

                public BteConnector BteConnector { get; init; }

                public TubeSize TubeSize { get; init; }

                public Earpiece Earpiece { get; init; }

                public Earbud Earbud { get; init; }

                public ModelingVent ModelingVent { get; init; }
        }
}
