using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using Zenrovio.AudiogramModule.Data;
using Zenrovio.AudiogramModule.Data.Audiological200;

namespace Zenrovio.AudiogramModule.Data
{
	/// <summary>
	/// Converts between a SessionData object graph and a flat 36128-byte record held in unmanaged
	/// memory. GetAudiogramData fills the record from SessionData and returns a copy of its bytes,
	/// while SetAudiogramData overwrites the record from bytes and rebuilds a SessionData. Sections
	/// start at fixed byte offsets: tone THR at 0 (18 slots of 446 bytes), tone MCL at 8028 (6 x
	/// 446), tone UCL at 10704 (6 x 446), speech DL at 20624 (12 x 398), speech SRT at 25400 (12 x
	/// 398), speech MCL at 30176 (12 x 214) and speech UCL at 32744 (12 x 214).
	/// </summary>
	public class DataConverter200:IDisposable
	{
        #region Data members

        /// <summary>
        /// Owned by this instance from construction until ReleaseSession. Every conversion reads
        /// and writes through this pointer without a null check, so they are only usable before
        /// Dispose.
        /// </summary>
        unsafe private TAudioSession* m_audioSession = null;
		private TextWriterTraceListener m_traceListener = null;

        #endregion

		/// <summary>
		/// The session record the conversions fill in place; it is released on Dispose.
		/// </summary>
		unsafe public DataConverter200()
		{
			// The loops in GetAudiogramData and SetAudiogramData touch 36128 bytes, so SessionSize
			// must be at least that.
			m_audioSession = (TAudioSession*)SessionRecordMemory.@new(TAudioSession.SessionSize);
		}

        #region destructors

		/// <summary>
		/// The record is freed only when disposing is true, which is the path Dispose() takes.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if (disposing) ReleaseSession();
		}

		public void Dispose()
		{
			Dispose( true );
			// Finalization is suppressed because the unmanaged record has already been released by
			// then.
			GC.SuppressFinalize( this );
			GC.KeepAlive( this );
		}

        /// <summary>
        /// Nulling the pointer after delete makes a second Dispose call do nothing instead of
        /// freeing the same block twice.
        /// </summary>
        unsafe private void ReleaseSession()
        {
            if (m_audioSession != null)
            {
                SessionRecordMemory.delete(m_audioSession);
                m_audioSession = null;
            }

            GC.KeepAlive( this);
        }

        #endregion

        #region interface methods

        /// <summary>
        /// Every section is written into the shared record, so calls on one instance must not
        /// overlap.
        /// </summary>
        unsafe public byte[] GetAudiogramData( SessionData audiogramSession )
		{
			byte[] noahAudiogramData = null;

			// The array length matches the byte count copied below, so every byte of the record is
			// returned.
			noahAudiogramData = new byte[ 36128 ];

			// The record is reinitialised first so slots that the session does not fill keep the
			// values CTAudioSession200.InitData gives them and not data from an earlier call.
			InitializeNOAHStruct();

			// set tone audiograms
			GetToneTHRAudiograms( audiogramSession );
			// Each section writer uses its own fixed offset range, so the order of these calls
			// does not affect the result.
			GetToneMCLAudiograms( audiogramSession );
			GetToneUCLAudiograms( audiogramSession );
			// set speech audiograms
			GetSpeechDLAudiograms( audiogramSession );
			GetSpeechSRTAudiograms( audiogramSession );
			GetSpeechMCLAudiograms( audiogramSession );
			GetSpeechUCLAudiograms( audiogramSession );

			void *priv = m_audioSession;

			// Copies byte by byte from the record start, giving the caller an independent managed
			// copy of the record.
			for (int i = 0; i < 36128; i++) // cast audiogram session to byte[]
			{
				noahAudiogramData[i] = *((byte*)priv);
				priv = ((byte*)priv)+1;
			}

			TraceSession("DataConverter::GetAudiogramData");

			return noahAudiogramData;
		}

		/// <summary>
		/// The array must hold at least 36128 bytes, or indexing throws IndexOutOfRangeException
		/// partway through, leaving the record partly overwritten. InitData is not called here, so
		/// every copied byte comes from the input.
		/// </summary>
		unsafe public SessionData SetAudiogramData( byte[] noahAudiogramData )
		{
			SessionData audiogramSession = null;

			void *priv = m_audioSession;
			int testDBSize = 36128;
			for (int i = 0; i < testDBSize; i++)	
				*(((byte*)priv)+i) = noahAudiogramData[i];
			
			TraceSession("DataConverter::SetAudiogramData");

			audiogramSession = new SessionData();
			// Parsing reads the record that was just overwritten, so the copy must come first.
			SetSessionData( audiogramSession );

			return audiogramSession;
		}

		#endregion
		
		#region audiogram init

		unsafe private void InitializeNOAHStruct()
		{
			CTAudioSession200 cAudioSession = null;
			cAudioSession = new CTAudioSession200();
			cAudioSession.InitData( m_audioSession );

			TraceSession("DataConverter200::InitializeNOAHStruct");
		}

		#endregion

		#region converting data formats

		/// <summary>
		/// The tone sections add audiograms before the speech sections do, so a new SessionData
		/// receives them in that order.
		/// </summary>
		private void SetSessionData( SessionData audiogramSession )
		{
			// set tone audiograms
			SetToneTHRAudiograms( audiogramSession );
			SetToneMCLAudiograms( audiogramSession );
			SetToneUCLAudiograms( audiogramSession);
			// set speech audiograms
			SetSpeechDLAudiograms( audiogramSession );
			SetSpeechSRTAudiograms( audiogramSession );
			SetSpeechMCLAudiograms( audiogramSession );
			SetSpeechUCLAudiograms( audiogramSession );
		}

		#region set audiogram methods

		/// <summary>
		/// Writes at most 18 THR audiograms, one per 446-byte slot. Extra list entries are ignored,
		/// and a null list leaves every slot as initialised.
		/// </summary>
		unsafe private void GetToneTHRAudiograms( SessionData audiogramSession )
		{
			ToneTHRAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;

			ArrayList audiogramList = audiogramSession.GetToneTHRAudiograms();
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				while(i < 18 && myEnumerator.MoveNext())
				{
					audiogram = (ToneTHRAudiogram)myEnumerator.Current;
					// Slot i starts at i*446, for example slot 2 at 892. Its first 206 bytes hold
					// the measuring condition.
					GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession+(i*446)));
					// The curve follows the condition at +206: 24 points of 10 bytes, 206 + 240 =
					// 446, which fills the slot exactly.
					GetCurvePoints(audiogram, (TTonePoint*)((byte*)m_audioSession+(i*446)+206));
					i++;
				}
			}
		}

		unsafe private void GetToneMCLAudiograms( SessionData audiogramSession )
		{
			ToneMCLAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;

			ArrayList audiogramList = audiogramSession.GetToneMCLAudiograms();
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				// Only 6 MCL slots exist: 8028 + 6*446 = 10704, which is where the UCL section
				// begins.
				while(i < 6 && myEnumerator.MoveNext())
				{
					audiogram = (ToneMCLAudiogram)myEnumerator.Current;
					GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession+8028+(i*446)));
					GetCurvePoints(audiogram, (TTonePoint*)((byte*)m_audioSession+8028+(i*446)+206));
					i++;
				}
			}
		}

		unsafe private void GetToneUCLAudiograms(SessionData audiogramSession)
		{
			ToneUCLAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;

			ArrayList audiogramList = audiogramSession.GetToneUCLAudiograms();
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				// The UCL section ends at 10704 + 6*446 = 13380. Bytes from there up to 20624 are
				// never written by these methods.
				while(i < 6 && myEnumerator.MoveNext())
				{
					audiogram = (ToneUCLAudiogram)myEnumerator.Current;
					GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession+10704+(i*446)));
					GetCurvePoints(audiogram, (TTonePoint*)((byte*)m_audioSession+10704+(i*446)+206));
					i++;
				}
			}
		}

		/// <summary>
		/// Speech slots hold a 206-byte condition followed by four shorts: Intensity1 and
		/// Intensity2 scaled by 10, the score scaled by 100, and the word count stored as is.
		/// </summary>
		unsafe private void GetSpeechDLAudiograms( SessionData audiogramSession )
		{
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;
			point = null;

			ArrayList audiogramList = audiogramSession.GetSpeechAudiometryAudiograms( SpeechAudiogramType.DiscriminationLoss );
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				// 12 DL slots of 398 bytes end at 20624 + 12*398 = 25400, the SRT section start.
				while(i < 12 && myEnumerator.MoveNext())
				{
					audiogram = (SpeechAudiometryAudiogram)myEnumerator.Current;
					GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession+20624+(i*398)));
					point = audiogram.GetPoint();
					*(short*)((byte*)m_audioSession+20624+(i*398)+206) = SetIntensityValue(point.Intensity1);
					*(short*)((byte*)m_audioSession+20624+(i*398)+208) = SetIntensityValue(point.Intensity2);
					*(short*)((byte*)m_audioSession+20624+(i*398)+210) = SetPercentValue(point.ScorePct);
					*(short*)((byte*)m_audioSession+20624+(i*398)+212) = point.Words;
					i++;
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void GetSpeechSRTAudiograms( SessionData audiogramSession )
		{
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;
			point = null;

			ArrayList audiogramList = audiogramSession.GetSpeechAudiometryAudiograms( SpeechAudiogramType.ReceptionThreshold );
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				// SRT ends at 25400 + 12*398 = 30176, where speech MCL begins.
				while(i < 12 && myEnumerator.MoveNext())
				{
					audiogram = (SpeechAudiometryAudiogram)myEnumerator.Current;
					GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession+25400+(i*398)));
					point = audiogram.GetPoint();
					*(short*)((byte*)m_audioSession+25400+(i*398)+206) = SetIntensityValue(point.Intensity1);
					*(short*)((byte*)m_audioSession+25400+(i*398)+208) = SetIntensityValue(point.Intensity2);
					*(short*)((byte*)m_audioSession+25400+(i*398)+210) = SetPercentValue(point.ScorePct);
					*(short*)((byte*)m_audioSession+25400+(i*398)+212) = point.Words;
					i++;
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void GetSpeechMCLAudiograms( SessionData audiogramSession )
		{
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;
			point = null;

			ArrayList audiogramList = audiogramSession.GetSpeechAudiometryAudiograms( SpeechAudiogramType.MCL );
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				while(i < 12 && myEnumerator.MoveNext())
				{
					audiogram = (SpeechAudiometryAudiogram)myEnumerator.Current;
					// MCL slots use a stride of 214 bytes, which is just the condition plus the
					// four point shorts (206 + 8). Only the first point returned by GetPoint is
					// stored.
					GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession+30176+(i*214)));
					point = audiogram.GetPoint();
					*(short*)((byte*)m_audioSession+30176+(i*214)+206) = SetIntensityValue(point.Intensity1);
					*(short*)((byte*)m_audioSession+30176+(i*214)+208) = SetIntensityValue(point.Intensity2);
					*(short*)((byte*)m_audioSession+30176+(i*214)+210) = SetPercentValue(point.ScorePct);
					*(short*)((byte*)m_audioSession+30176+(i*214)+212) = point.Words;
					i++;
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void GetSpeechUCLAudiograms( SessionData audiogramSession )
		{
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;
			IEnumerator myEnumerator = null;
			int i = 0;

			myEnumerator = null;
			audiogram = null;
			point = null;

			ArrayList audiogramList = audiogramSession.GetSpeechAudiometryAudiograms( SpeechAudiogramType.UCL );
			if (!ReferenceEquals(audiogramList, null))
			{
				myEnumerator = audiogramList.GetEnumerator();
				i = 0;
				// UCL ends at 32744 + 12*214 = 35312, inside the 36128-byte record.
				while(i < 12 && myEnumerator.MoveNext())
				{
					audiogram = (SpeechAudiometryAudiogram)myEnumerator.Current;
                    GetMeasCond(audiogram.MeasCond, (TMeasCond*)((byte*)m_audioSession + 32744 + (i * 214)));
                    point = audiogram.GetPoint();
                    *(short*)((byte*)m_audioSession + 32744 + (i * 214) + 206) = SetIntensityValue(point.Intensity1);
                    *(short*)((byte*)m_audioSession + 32744 + (i * 214) + 208) = SetIntensityValue(point.Intensity2);
                    *(short*)((byte*)m_audioSession + 32744 + (i * 214) + 210) = SetPercentValue(point.ScorePct);
                    *(short*)((byte*)m_audioSession + 32744 + (i * 214) + 212) = point.Words;
					i++;
				}
			}

			GC.KeepAlive( this );
		}

		#endregion
		#region get audiogram methods

		/// <summary>
		/// Rebuilds THR audiograms from all 18 slots, whether or not they were filled, and keeps a
		/// slot only if its condition says a signal was output.
		/// </summary>
		unsafe private void SetToneTHRAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			ToneTHRAudiogram thrAudiogram = null;

			for (int i = 0; i < 18; i++)
			{
				measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+(i*446)));
                // A slot is skipped when SignalOutput1 is NOSIGNAL or the raw short is -32767, so
                // slots left with either value produce no audiogram.
                if ((measCond.SignalOutput1 != SignalOutput.NOSIGNAL) && (((short)measCond.SignalOutput1)!= -32767))
                {
					thrAudiogram = new ToneTHRAudiogram( measCond );
					AddCurvePoints( thrAudiogram, (TTonePoint*)((byte*)m_audioSession+(i*446)+206) );
					audiogramSession.AddPureToneAudiogram( thrAudiogram );
				}
			}

            GC.KeepAlive( this );
		}

		unsafe private void SetToneMCLAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			ToneMCLAudiogram mclAudiogram = null;

			for (int i = 0; i < 6; i++)
			{
				measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+8028+(i*446)));
                if ((measCond.SignalOutput1 != SignalOutput.NOSIGNAL) && (((short)measCond.SignalOutput1) != -32767))
                {
					mclAudiogram = new ToneMCLAudiogram( measCond );
					AddCurvePoints( mclAudiogram, (TTonePoint*)((byte*)m_audioSession+8028+(i*446)+206) );
					audiogramSession.AddPureToneAudiogram( mclAudiogram );
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void SetToneUCLAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			ToneUCLAudiogram uclAudiogram = null;

			// UCL slots use the same 446-byte layout as THR, offset by 10704, for example slot 1
			// at 11150.
			for (int i = 0; i < 6; i++)
			{
				measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+10704+(i*446)));
                if ((measCond.SignalOutput1 != SignalOutput.NOSIGNAL) && (((short)measCond.SignalOutput1) != -32767))
                {
					uclAudiogram = new ToneUCLAudiogram( measCond );
					AddCurvePoints( uclAudiogram, (TTonePoint*)((byte*)m_audioSession+10704+(i*446)+206) );
					audiogramSession.AddPureToneAudiogram( uclAudiogram );
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void SetSpeechDLAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;

			// Speech slots are filtered only on NOSIGNAL, unlike the tone slots, so a -32767
			// SignalOutput1 still produces an audiogram here.
			for (int i = 0; i < 12; i++)
			{
				measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+20624+(i*398)));
                if (measCond.SignalOutput1 != SignalOutput.NOSIGNAL)
                {
					audiogram = new SpeechAudiometryAudiogram( SpeechAudiogramType.DiscriminationLoss, measCond );
					point = new SpeechPoint();
					// Stored intensities are divided by 10 on read, for example 455 becomes 45.
					// Integer division truncates toward zero, so a tenths digit is dropped.
					point.Intensity1 = GetIntensityValue(*(short*)((byte*)m_audioSession+20624+(i*398)+206));
					point.Intensity2 = GetIntensityValue(*(short*)((byte*)m_audioSession+20624+(i*398)+208));
					// The stored score is divided by 100, for example 7550 becomes 75.
					point.ScorePct = GetPercentValue(*(short*)((byte*)m_audioSession+20624+(i*398)+210));
					point.Words = *(short*)((byte*)m_audioSession+20624+(i*398)+212);
					audiogram.AddPoint( point );
					audiogramSession.AddSpeechAudiometryAudiogram( audiogram );
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void SetSpeechSRTAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;

			for (int i = 0; i < 12; i++)
			{
				measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+25400+(i*398)));
                if (measCond.SignalOutput1 != SignalOutput.NOSIGNAL)
				{
					audiogram = new SpeechAudiometryAudiogram( SpeechAudiogramType.ReceptionThreshold, measCond );
					point = new SpeechPoint();
					point.Intensity1 = GetIntensityValue(*(short*)((byte*)m_audioSession+25400+(i*398)+206));
					point.Intensity2 = GetIntensityValue(*(short*)((byte*)m_audioSession+25400+(i*398)+208));
					point.ScorePct = GetPercentValue(*(short*)((byte*)m_audioSession+25400+(i*398)+210));
					point.Words = *(short*)((byte*)m_audioSession+25400+(i*398)+212);
					audiogram.AddPoint( point );
					audiogramSession.AddSpeechAudiometryAudiogram( audiogram );
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void SetSpeechMCLAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;

			for (int i = 0; i < 12; i++)
			{
				// MCL and UCL speech slots are read with the 214-byte stride, the same stride
				// GetSpeechMCLAudiograms writes with.
				measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+30176+(i*214)));
                if (measCond.SignalOutput1 != SignalOutput.NOSIGNAL)
				{
					audiogram = new SpeechAudiometryAudiogram( SpeechAudiogramType.MCL, measCond );
					point = new SpeechPoint();
					point.Intensity1 = GetIntensityValue(*(short*)((byte*)m_audioSession+30176+(i*214)+206));
					point.Intensity2 = GetIntensityValue(*(short*)((byte*)m_audioSession+30176+(i*214)+208));
					point.ScorePct = GetPercentValue(*(short*)((byte*)m_audioSession+30176+(i*214)+210));
					point.Words = *(short*)((byte*)m_audioSession+30176+(i*214)+212);
					audiogram.AddPoint( point );
					audiogramSession.AddSpeechAudiometryAudiogram( audiogram );
				}
			}

			GC.KeepAlive( this );
		}

		unsafe private void SetSpeechUCLAudiograms( SessionData audiogramSession )
		{
			MeasuringCondition measCond = null;
			SpeechPoint point = null;
			SpeechAudiometryAudiogram audiogram = null;

			for (int i = 0; i < 12; i++)
			{
                measCond = SetMeasCond((TMeasCond*)((byte*)m_audioSession+32744+(i*214)));
                if (measCond.SignalOutput1 != SignalOutput.NOSIGNAL)
                {
					audiogram = new SpeechAudiometryAudiogram( SpeechAudiogramType.UCL, measCond);
					point = new SpeechPoint();
                    point.Intensity1 = GetIntensityValue(*(short*)((byte*)m_audioSession + 32744 + (i * 214) + 206));
                    point.Intensity2 = GetIntensityValue(*(short*)((byte*)m_audioSession + 32744 + (i * 214) + 208));
                    point.ScorePct = GetPercentValue(*(short*)((byte*)m_audioSession + 32744 + (i * 214) + 210));
                    point.Words = *(short*)((byte*)m_audioSession + 32744 + (i * 214) + 212);
					audiogram.AddPoint( point );
					audiogramSession.AddSpeechAudiometryAudiogram( audiogram );
				}
			}

			GC.KeepAlive( this );
		}

		#endregion
		#region common methods

		/// <summary>
		/// Writes only the listed 2-byte fields of the 206-byte condition block. Bytes in the gaps,
		/// such as 4–11 and 24–51, keep whatever the record already held. Each enum is cast
		/// straight to short.
		/// </summary>
		unsafe private void GetMeasCond( MeasuringCondition asdMeasCond, TMeasCond* measCond )
		{
			*(short*)measCond = (short)asdMeasCond.SignalType1;
			*(short*)((byte*)measCond+2) = (short)asdMeasCond.SignalType2;
			*(short*)((byte*)measCond+12) = (short)asdMeasCond.AuxParm1;
			*(short*)((byte*)measCond+14) = (short)asdMeasCond.AuxParm2;
			*(short*)((byte*)measCond+16) = (short)asdMeasCond.SignalOutput1;
			*(short*)((byte*)measCond+18) = (short)asdMeasCond.SignalOutput2;
			*(short*)((byte*)measCond+20) = (short)asdMeasCond.PresentType1;
			*(short*)((byte*)measCond+22) = (short)asdMeasCond.PresentType2;
			*(short*)((byte*)measCond+52) = (short)asdMeasCond.TransType1;
			*(short*)((byte*)measCond+54) = (short)asdMeasCond.TransType2;
			*(short*)((byte*)measCond+56) = (short)asdMeasCond.TransCalStand1;
			*(short*)((byte*)measCond+58) = (short)asdMeasCond.TransCalStand2;
			*(short*)((byte*)measCond+60) = (short)asdMeasCond.dBWeighting1;
			*(short*)((byte*)measCond+62) = (short)asdMeasCond.dBWeighting2;
			*(short*)((byte*)measCond+64) = (short)asdMeasCond.Condition1;
			*(short*)((byte*)measCond+66) = (short)asdMeasCond.Condition2;

			// The word list occupies bytes 172 to 203 of the block, as 16 UTF-16 units.
			GetWordList( asdMeasCond, measCond );
		}

		/// <summary>
		/// Mirrors GetMeasCond field for field at the same offsets, so the two round-trip these
		/// fields. Raw shorts are cast to the enum types even when they match no named member.
		/// </summary>
		unsafe private MeasuringCondition SetMeasCond( TMeasCond* measCond )
		{
			MeasuringCondition asdMeasCond = null;

			asdMeasCond = new MeasuringCondition();
			asdMeasCond.SignalType1 = (Signal)(*(short*)measCond);
			asdMeasCond.SignalType2 = (Signal)(*(short*)((byte*)measCond+2));
			asdMeasCond.AuxParm1 = (AUXParm)(*(short*)((byte*)measCond+12));
			asdMeasCond.AuxParm2 = (AUXParm)(*(short*)((byte*)measCond+14));
			asdMeasCond.SignalOutput1 = (SignalOutput)(*(short*)((byte*)measCond+16));
			asdMeasCond.SignalOutput2 = (SignalOutput)(*(short*)((byte*)measCond+18));
			asdMeasCond.PresentType1 = (PresentType)(*(short*)((byte*)measCond+20));
			asdMeasCond.PresentType2 = (PresentType)(*(short*)((byte*)measCond+22));
			asdMeasCond.TransType1 = (TransType)(*(short*)((byte*)measCond+52));
			asdMeasCond.TransType2 = (TransType)(*(short*)((byte*)measCond+54));
			asdMeasCond.TransCalStand1 = (TransCalStand)(*(short*)((byte*)measCond+56));
			asdMeasCond.TransCalStand2 = (TransCalStand)(*(short*)((byte*)measCond+58));
			asdMeasCond.dBWeighting1 = (dbWeighting)(*(short*)((byte*)measCond+60));
			asdMeasCond.dBWeighting2 = (dbWeighting)(*(short*)((byte*)measCond+62));
			asdMeasCond.Condition1 = (Condition)(*(short*)((byte*)measCond+64));
			asdMeasCond.Condition2 = (Condition)(*(short*)((byte*)measCond+66));
			asdMeasCond.WordList = SetWordList( measCond );

			GC.KeepAlive( this );

			return asdMeasCond;
		}

		/// <summary>
		/// Writes at most 24 points. Each 10-byte point holds Freq1 at +0, Intensity1 at +2, Freq2
		/// at +4, Intensity2 at +6 and Status at +8. Points past the list's end are left as they
		/// were.
		/// </summary>
		unsafe private void GetCurvePoints( PureToneAudiogram audiogram, TTonePoint* curve )
		{
			IEnumerator myEnumerator = null;
			TonePoint point = null;
			ArrayList curveList = null;
			int i = 0;

			curveList = audiogram.GetPoints();
			myEnumerator = curveList.GetEnumerator();
			i = 0;
			while	(i < 24 && myEnumerator.MoveNext())
			{
				point = (TonePoint)myEnumerator.Current;
				*(short*)((byte*)curve+(i*10)) = point.Freq1;
				*(short*)((byte*)curve+(i*10)+4) = point.Freq2;
				*(short*)((byte*)curve+(i*10)+2) = SetIntensityValue(point.Intensity1);
				*(short*)((byte*)curve+(i*10)+6) = SetIntensityValue(point.Intensity2);
				*(short*)((byte*)curve+(i*10)+8) = (short)point.Status;
				i++;
			}

			GC.KeepAlive( this );
		}

		/// <summary>
		/// Scans all 24 point positions and adds only those whose Freq1 is not -32767, so empty
		/// positions can sit between filled ones.
		/// </summary>
		unsafe private void AddCurvePoints( PureToneAudiogram audiogram, TTonePoint* curve )
		{
			TonePoint point = null;
			int i = 0;

			for (i = 0; i < 24; i++)
			{
				if (*(short*)((byte*)curve+(i*10)) != -32767 /*0x8001*/)
				{
					// The constructor takes Freq1. The other fields are set afterwards from their
					// offsets.
					point = new TonePoint( *(short*)((byte*)curve+(i*10)) );
					point.Freq2 = *(short*)((byte*)curve+(i*10)+4);
					point.Intensity1 = GetIntensityValue(*(short*)((byte*)curve+(i*10)+2));
					point.Intensity2 = GetIntensityValue(*(short*)((byte*)curve+(i*10)+6));
					point.Status = (PointStatus)(*(short*)((byte*)curve+(i*10)+8));
					audiogram.AddPoint( point );
				}
			}

			GC.KeepAlive( this );
		}

		/// <summary>
		/// Scales by 10 and passes -32767 through unchanged, for example 45 becomes 450. The result
		/// fits a short only for inputs from -3276 to 3276.
		/// </summary>
		private short SetIntensityValue( short val )
		{
			int valDouble = 0;

            if (val == -32767) valDouble = -32767;
            else valDouble = val * 10;

			return (short)valDouble;
		}

		/// <summary>
		/// Inverse of SetIntensityValue: 450 becomes 45 and -32767 stays -32767. Any other value is
		/// divided by 10 with truncation.
		/// </summary>
		private short GetIntensityValue( short val )
		{
			int valDouble = 0;

            if (val == -32767) valDouble = val;
            else valDouble = val / 10;

			return (short)valDouble;
		}

		/// <summary>
		/// Scales a percentage by 100 and keeps -32767, for example 75 becomes 7500. The result
		/// fits a short only for inputs from -327 to 327.
		/// </summary>
		private short SetPercentValue( short val )
		{
			if (val == -32767) return val;
			return (short)(val * 100);
		}

		/// <summary>
		/// Divides by 100 with truncation: 7599 becomes 75, and -32767 passes through unchanged.
		/// </summary>
		private short GetPercentValue( short val )
		{
			int valDouble = 0;
			
			if (val == -32767) valDouble = val;
			else valDouble = val / 100;

			return (short)valDouble;
		}

		/// <summary>
		/// Reads up to 16 UTF-16 units from offset 172 and stops at the first zero. A block with no
		/// zero yields all 16 characters.
		/// </summary>
		unsafe private string SetWordList( TMeasCond* measCond )
		{
			StringBuilder wordList = new StringBuilder(16);

			for (int i = 0; i < 16; i++)
			{
				short character = *(short*)((byte*)measCond+172+(i*2));
				if (character == 0) break;
				wordList.Append((char)character);
			}

			string strWordList = wordList.ToString();

			GC.KeepAlive( this );

			return strWordList;
		}

		/// <summary>
		/// Copies at most 16 characters into offset 172, so longer lists are cut to their first 16.
		/// No zero is written after a shorter list, so the bytes after it keep their previous
		/// contents.
		/// </summary>
		unsafe private void GetWordList( MeasuringCondition asdMeasCond, TMeasCond* measCond )
		{
			char[] charArray = null;
			String strWordList = null;
			
			charArray = null;

			strWordList = asdMeasCond.WordList;
			charArray = strWordList.ToCharArray();
			int copyLength;
			if (charArray.Length > 16)
				copyLength = 16;
			else copyLength = charArray.Length;

			// Marshal.Copy with a char[] copies copyLength 2-byte units, for example 5 characters
			// fill bytes 172 to 181.
			Marshal.Copy(charArray,0,(IntPtr)((byte*)measCond+172),copyLength);

			GC.KeepAlive( this );
		}

		#endregion

		#endregion

        #region trace authors

		private void InitTrace()
		{
		}

		private void TraceSession( String headerText )
		{
		}

        #endregion
	}
}
