/*
 * Simulates a speech-mapping device by answering client-data, RECD and screen-capture requests
 * with stored or randomly generated data. Each public request method starts a new thread that runs
 * its private worker and returns true at once. The result arrives later, when the worker passes it
 * to SetClientData, GetMeasuredRECD, GetClientData or ScreenCapture, and those calls run on the
 * new thread rather than the caller's. getClient walks the configs tree to pick one random mode
 * and, within it, a random target, transducer, instruments, ventings and RECD settings, then
 * builds two assessments from random level curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MODEL = Gallavia.Common.Equipment;
using SM = Gallavia.Speechmap;

using Gallavia.Audiometry;
using Gallavia.Speechmap;

namespace Gallavia.FittingSimulator
{
    public partial class Speechmap : ISpeechmap
    {
        /// <summary>
        /// The true return only means the thread was started. It comes back before clientData is
        /// written, and the real outcome is reported through SetClientData.
        /// </summary>
        public bool setClientData(IMode mode, Prescription prescription)
        {
            Thread T = new Thread(new ThreadStart(() =>
            {
                setClient(mode, prescription);
            }));
            T.Start();

            return true;
        }
        private void setClient(IMode mode, Prescription prescription)
        {
            // The flag passed on is always true, because nothing in this worker can report a
            // failure.
            bool result = true;
            // This write happens on the worker thread, so code that reads clientData right after
            // setClientData returns may still see the previous prescription.
            clientData = prescription;

            this.SetClientData(result);
        }
        /// <summary>
        /// Follows the same pattern as setClientData: it returns true at once, and the generated
        /// data is delivered through GetMeasuredRECD.
        /// </summary>
        public bool getMeasuredRECD(ISide side)
        {
            Thread T = new Thread(new ThreadStart(() =>
            {
                getRECD(side);
            }));
            T.Start();

            return true;            
        }
        private void getRECD(ISide side)
        {
            Random rand = new Random();
            // Random.Next excludes its upper bound, so each RECD value lies in 20..59.
            int randHighStart = 20;
            int randHighStop = 60;

            IRECDType type = new RECDType("ha1recd", "HA-1 RECD");
            IRECDEarpiece earpiece = new RECDEarpiece("foamtip", "Foamtip");
            List<string> dataLeft = new List<string>();
            List<string> dataRight = new List<string>();

            // The loop runs for a = 0..12, which gives 13 values per ear, each formatted with the
            // class's culture field.
            for (int a = 0; a <= 13 - 1; a++)
            {
                dataLeft.Add(rand.Next(randHighStart, randHighStop).ToString(culture));
                dataRight.Add(rand.Next(randHighStart, randHighStop).ToString(culture));
            }

            List<IPoint> screenLeft = null;
            List<IPoint> screenRight = null;
            // The key "wrecd" selects the wide frequency table, and any other key uses the
            // standard Audiogram table.
            if (type.key == "wrecd")
            {
                screenLeft = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, dataLeft);
                screenRight = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, dataRight);
            }
            else
            {
                screenLeft = Point.toPoints(Audiogram.FREQUENCIES, dataLeft);
                screenRight = Point.toPoints(Audiogram.FREQUENCIES, dataRight);
            }
            
            RECD leftRecd = new RECD(type, earpiece, screenLeft);
            RECD rightRecd = new RECD(type, earpiece, screenRight);

            // Each ear gets an audiometry that holds only its RECD, with the other six slots left
            // null.
            SM.Audiometry aud1 = new SM.Audiometry(null, null, null, leftRecd, null, null, null);
            SM.Audiometry aud2 = new SM.Audiometry(null, null, null, rightRecd, null, null, null);

            // "left" drops the right ear's data and "right" drops the left's. Any other key keeps
            // both, so the assessment then carries both ears.
            if (side.key == "left")
            {
                aud2 = null;
            }
            else if (side.key == "right")
            {
                aud1 = null;
            }

            this.GetMeasuredRECD(new SM.Assessment(null, aud1, aud2));
        }
        public bool getClientData()
        {
            Thread T = new Thread(new ThreadStart(() =>
            {
                getClient();
            }));
            T.Start();

            return true;
        }
        /// <summary>
        /// Unlike the other workers this one is public. Calling it directly does the work on the
        /// caller's thread, while getClientData runs it on its own thread.
        /// </summary>
        public void getClient()
        {
            Random rand = new Random();
            int ageStart = 0;
            int ageStop = 1200;

            int rangeStart10 = 10;
            int rangeStart20 = 20;
            int rangeStart30 = 30;
            int rangeStart40 = 40;
            int rangeStart80 = 80;
            int rangeStart90 = 90;
            int rangeStart120 = 120;

            int rangeEnd10 = 10;

            Prescription client = null;
            List<string> lvlPointsAid = new List<string>();

            // Picks an age from 0 to 1199 months, which is just under 100 years.
            SM.Assessment.Age age = SM.Assessment.Age.Months(rand.Next(ageStart, ageStop));

            // Each index is drawn from 0..Count-1 of its list. For an empty list, Random.Next(0,
            // 0) returns 0, and the indexing that follows throws ArgumentOutOfRangeException on
            // the worker thread. modeIdx must be drawn first because every later list is reached
            // through it.
            int modeIdx = rand.Next(0, configs.modes.Count);
            int targetIdx = rand.Next(0, configs.modes[modeIdx].targets.Count);
            int transducerIdx = rand.Next(0, configs.modes[modeIdx].targets[targetIdx].transducers.Count);
            int languageIdx = rand.Next(0, configs.modes[modeIdx].targets[targetIdx].languagetypes.Count);
            int binauralIdx = rand.Next(0, configs.modes[modeIdx].targets[targetIdx].binaural.Count);
            int recdTypeIdx = rand.Next(0, configs.modes[modeIdx].recdtypes.Count);
            int recdEarpieceIdx = rand.Next(0, configs.modes[modeIdx].recdearpieces.Count);
            int instrumentIdx = rand.Next(0, configs.modes[modeIdx].instruments.Count);
            int ventingIdx = rand.Next(0, configs.modes[modeIdx].instruments[instrumentIdx].ventings.Count);
            // The second instrument is drawn on its own, so it can match the first one or differ
            // from it.
            int instrumentIdx2 = rand.Next(0, configs.modes[modeIdx].instruments.Count);
            int ventingIdx2 = rand.Next(0, configs.modes[modeIdx].instruments[instrumentIdx2].ventings.Count);

            // Gives a value of 0..24, which is written unchanged at every point of both MPO
            // curves.
            int maximumPowerOutput = rand.Next(0, 25);            

            ITransducer t = configs.modes[modeIdx].targets[targetIdx].transducers[transducerIdx];
            ILanguageType l = configs.modes[modeIdx].targets[targetIdx].languagetypes[languageIdx];
            IBinaural b = configs.modes[modeIdx].targets[targetIdx].binaural[binauralIdx];
            // The new target keeps the chosen target's key and title but narrows its lists to the
            // single transducer, language type and binaural option picked above.
            ITarget T = new SM.Target(configs.modes[modeIdx].targets[targetIdx].key, configs.modes[modeIdx].targets[targetIdx].title, new List<ITransducer> { t }, new List<ILanguageType> { l }, new List<IBinaural> { b });

            // The count is 12 for the VF2 model and 10 otherwise. Because the loops run while a <=
            // Frequencies, each curve gets 13 or 11 points.
            int Frequencies = 12;

            if (!this._TargetModel.Equals(MODEL.VF2))
            {
                Frequencies = 10;
            }

            lvlPointsAid = new List<string>();

            // The base is 40..79, and each point falls between base-10 and base+9; for example,
            // base 55 gives points from 45 to 64. Every random curve below uses this scheme with
            // its own base range.
            int audiogramStart = rand.Next(rangeStart40, rangeStart80);
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((audiogramStart - rangeEnd10), (audiogramStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidAudiogramLeft = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            // The controls base is 10..29, so its points span 0..38.
            int aidControlStart = rand.Next(rangeStart10, rangeStart30);
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((aidControlStart - rangeEnd10), (aidControlStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidControlsLeft = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            // The feedback base is 90..119, so its points span 80..128.
            int aidFeedbackStart = rand.Next(rangeStart90, rangeStart120);
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((aidFeedbackStart - rangeEnd10), (aidFeedbackStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidFeedbackLeft = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            int aidREOGLeftStart = rand.Next(rangeStart40, rangeStart80);
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((aidREOGLeftStart - rangeEnd10), (aidREOGLeftStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidREOGLeft = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            int audiogramREOGRightStart = rand.Next(rangeStart40, rangeStart80);
            for (int a = 0; a <= Frequencies; a++)
            {
                // Like the other curves, the list is reset before this loop, so the right
                // REOG curve holds only its own values.
                lvlPointsAid.Add(rand.Next((audiogramREOGRightStart - rangeEnd10), (audiogramREOGRightStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidREOGRight = Audiogram.fromLevelStrings(lvlPointsAid);

            // The list is reset here, so the first MPO curve holds only the constant MPO values.
            lvlPointsAid = new List<string>();
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(maximumPowerOutput.ToString(culture));
            }

            ICurve aidMPO = Audiogram.fromLevelStrings(lvlPointsAid);

            // The same RECD type and earpiece indices are reused for the second assessment, so
            // both assessments always share the RECD type and earpiece.
            IRECDType aidRecdType = configs.modes[modeIdx].recdtypes[recdTypeIdx];
            IRECDEarpiece aidRecdEarpiece = configs.modes[modeIdx].recdearpieces[recdEarpieceIdx];

            // The laboratory base is 20..39, so these RECD levels span 10..48.
            int laboratoryLevelStart = rand.Next(rangeStart20, rangeStart40);

            lvlPointsAid = new List<string>();
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((laboratoryLevelStart - rangeEnd10), (laboratoryLevelStart + rangeEnd10)).ToString(culture));
            }

            List<IPoint> pointsAid = null;

            // The RECD points use the frequency table chosen by the RECD type, while the number of
            // levels comes from the Frequencies count, which depends on the target model.
            if (aidRecdType.key == "wrecd")
            {
                pointsAid = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, lvlPointsAid);
            }
            else
            {
                pointsAid = Point.toPoints(Audiogram.FREQUENCIES, lvlPointsAid);
            }

            IInstrument I = configs.modes[modeIdx].instruments[instrumentIdx];
            IVenting V = configs.modes[modeIdx].instruments[instrumentIdx].ventings[ventingIdx];

            lvlPointsAid = new List<string>();

            // The second set redraws every base into the same variables, so its curves do not
            // depend on the first set's values.
            audiogramStart = rand.Next(rangeStart40, rangeStart80);

            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((audiogramStart - rangeEnd10), (audiogramStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidAudiogramLeft2 = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            aidControlStart = rand.Next(rangeStart10, rangeStart30);

            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((aidControlStart - rangeEnd10), (aidControlStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidControlsLeft2 = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            aidFeedbackStart = rand.Next(rangeStart90, rangeStart120);

            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((aidFeedbackStart - rangeEnd10), (aidFeedbackStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidFeedbackLeft2 = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            aidREOGLeftStart = rand.Next(rangeStart40, rangeStart80);

            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((aidREOGLeftStart - rangeEnd10), (aidREOGLeftStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidREOGLeft2 = Audiogram.fromLevelStrings(lvlPointsAid);

            lvlPointsAid = new List<string>();

            audiogramREOGRightStart = rand.Next(rangeStart40, rangeStart80);

            // The list is reset before this loop, so the second right REOG curve holds only its
            // own values.
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((audiogramREOGRightStart - rangeEnd10), (audiogramREOGRightStart + rangeEnd10)).ToString(culture));
            }

            ICurve aidREOGRight2 = Audiogram.fromLevelStrings(lvlPointsAid);

            // The list is reset here, so the second MPO curve holds only the constant
            // maximumPowerOutput values, like the first one.
            lvlPointsAid = new List<string>();
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(maximumPowerOutput.ToString(culture));
            }

            ICurve aidMPO2 = Audiogram.fromLevelStrings(lvlPointsAid);

            // These repeat the indices used for the first set, as noted where aidRecdType is
            // chosen.
            IRECDType aidRecdType2 = configs.modes[modeIdx].recdtypes[recdTypeIdx];
            IRECDEarpiece aidRecdEarpiece2 = configs.modes[modeIdx].recdearpieces[recdEarpieceIdx];

            laboratoryLevelStart = rand.Next(rangeStart20, rangeStart40);

            lvlPointsAid = new List<string>();
            for (int a = 0; a <= Frequencies; a++)
            {
                lvlPointsAid.Add(rand.Next((laboratoryLevelStart - rangeEnd10), (laboratoryLevelStart + rangeEnd10)).ToString(culture));
            }

            List<IPoint> pointsAid2 = null;
            if (aidRecdType2.key == "wrecd")
            {
                pointsAid2 = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, lvlPointsAid);
            }
            else
            {
                pointsAid2 = Point.toPoints(Audiogram.FREQUENCIES, lvlPointsAid);
            }

            IInstrument I2 = configs.modes[modeIdx].instruments[instrumentIdx2];
            IVenting V2 = configs.modes[modeIdx].instruments[instrumentIdx2].ventings[ventingIdx2];

            // atm1 is built from the first set of curves and atm2 from the second, and they are
            // passed to the assessment in that order.
            SM.Audiometry atm1 = SM.Assessment.Audiometry(aidAudiogramLeft, aidControlsLeft, aidFeedbackLeft, new RECD(aidRecdType, aidRecdEarpiece, pointsAid), aidMPO, aidREOGLeft, aidREOGRight);
            SM.Audiometry atm2 = SM.Assessment.Audiometry(aidAudiogramLeft2, aidControlsLeft2, aidFeedbackLeft2, new RECD(aidRecdType2, aidRecdEarpiece2, pointsAid2), aidMPO2, aidREOGLeft2, aidREOGRight2);

            // The fitting pairs the first instrument and venting with the second ones, together
            // with the chosen transducer and binaural option.
            Fitting F1 = new Fitting(t, I, V, I2, V2, b);
            SM.Assessment A1 = SM.Prescription.Assessment(age, atm1, atm2);

            // The prescription takes _sides as it stands. clientData is not updated here; the
            // result goes out only through GetClientData.
            client = new Prescription(T, l, F1, A1, this._sides);

            this.GetClientData(client);
        }
        /// <summary>
        /// Uses the same thread-and-return-true pattern as the other request methods, and its
        /// worker always reports through ScreenCapture.
        /// </summary>
        public bool getScreenCapture(IMode mode, ISide side)
        {
            Thread T = new Thread(new ThreadStart(() =>
            {
                getScreen(mode, side);
            }));
            T.Start();

            return true;
        }

        /// <summary>
        /// The simulator has no screen to capture: it reports the capture with no image, as the
        /// server client does for a reply without a result.
        /// </summary>
        private void getScreen(IMode mode, ISide side)
        {
            ScreenCapture(null);
        }
    }
}
