// Stand-in for the measurement server: its simulated device ("Simulated Measurements"). A small model of a
// person following the breath pacer over real time: breathing, heart rate with respiratory sinus arrhythmia,
// heart beats, ECG and pulse (BVP) waveforms, skin conductance; heart rate variability ("smoothness") is
// computed from the heart rate series by a spectral analysis, as a real device would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SVServer
{
	sealed class MeasurementInfo
	{
		public string ID, Name, Units, ShortUnits;
		public char Attribute;
		public bool Spectral, IsPercent, Recorded;
		public double Low, High;

		public MeasurementInfo(string id, string name, string units, string shortUnits, char attribute, double low, double high, bool recorded = false, bool isPercent = false, bool spectral = false)
		{
			ID = id; Name = name; Units = units; ShortUnits = shortUnits; Attribute = attribute;
			Low = low; High = high; Recorded = recorded; IsPercent = isPercent; Spectral = spectral;
		}

		public static readonly MeasurementInfo[] All = new MeasurementInfo[]
		{
			new MeasurementInfo("WDBVP", "Blood Volume Pulse", "Arbitrary Units", "", 'B', 0, 100),
			new MeasurementInfo("WDHRS", "Heart Rate", "Beats / Min.", "bpm", 'H', 40, 120, true),
			new MeasurementInfo("WDHRA", "Average Heart Rate", "Beats / Min.", "bpm", 'R', 40, 120, true),
			new MeasurementInfo("WDHRR", "Heart Rate Range", "Beats / Min.", "bpm", 'G', 0, 30, true),
			new MeasurementInfo("WDHRVLFP", "Heart Rate Smoothness", "Percent", "%", 'V', 0, 1, true, true),
			new MeasurementInfo("WDHRVLFPABS", "LF / Other", "Ratio", "", 'L', 0, 5, true),
			new MeasurementInfo("WDZ42", "Highest LF Peak Power", "Fraction", "", 'K', 0, 1, true, true),
			new MeasurementInfo("WDHRSPECTRAL", "Heart Rate Spectrum", "Hz", "", 'F', 0, 256, false, false, true),
			new MeasurementInfo("BREATHPACER", "Breath Pacer", "Percent", "%", 'Z', 0, 1, true, true),
			new MeasurementInfo("WDZ00SECONDSPERBREATH", "Seconds per Breath", "Seconds / Breath", "s", 'Q', 0, 20, true),
			new MeasurementInfo("WDZ17", "Pulse Amplitude", "Arbitrary Units", "", 'U', 0, 100, true),
			new MeasurementInfo("WDZ41", "Pulse Volume", "Arbitrary Units", "", 'P', 0, 100),
			new MeasurementInfo("WDSCL", "Skin Conductance", "Microsiemens", "uS", 'C', 0, 30, true),
			new MeasurementInfo("WDSCLST", "Skin Conductance Short-Term", "Microsiemens", "uS", 'S', 0, 5, true),
			new MeasurementInfo("WDSCLR", "Skin Conductance to Target", "Percent", "%", 'X', 0, 1, false, true),
			new MeasurementInfo("WDZ18", "Valence", "", "", 'a', -1, 1),
			new MeasurementInfo("WDZ19", "Arousal", "", "", 'b', -1, 1),
			new MeasurementInfo("WDZ20", "Activity", "", "", 'c', 0, 1),
			new MeasurementInfo("WDZ21", "Heart Rate Mirrored", "", "", 'd', 0, 1),
			new MeasurementInfo("WDZ22", "Heart Rate Ranged", "", "", 'e', 0, 1),
			new MeasurementInfo("WDZ23", "Heart Rate Mirrored Ranged", "", "", 'f', 0, 1),
			new MeasurementInfo("WDZ25", "SCL Above Average Ranged", "", "", 'g', 0, 1),
			new MeasurementInfo("WDZ26", "HRV Ranged", "", "", 'h', 0, 1),
			new MeasurementInfo("WDZ27", "SCL Stability Ranged", "", "", 'i', 0, 1),
			new MeasurementInfo("WDZ29", "SCL Ranged", "", "", 'j', 0, 1),
			new MeasurementInfo("WDZ31", "Heart Rate Smooth", "", "", 'k', 0, 1),
			new MeasurementInfo("WDZ32", "Heart Rate Range Ranged", "", "", 'l', 0, 1),
			new MeasurementInfo("WDZ33", "Heart Rate LF", "", "", 'm', 0, 1),
			new MeasurementInfo("WDZ34", "Heart Rate HF", "", "", 'n', 0, 1),
			new MeasurementInfo("WDZ35", "LF Dominant", "", "", 'o', 0, 1),
			new MeasurementInfo("WDZ36", "Emotion Strengths", "", "", 'p', 0, 1, false, false, true),
			new MeasurementInfo("WDZ39", "Valence Adjusted", "", "", 'q', -1, 1),
		};

		public static MeasurementInfo Find(string id)
		{
			return All.FirstOrDefault(m => m.ID == id);
		}
	}

	sealed class Device
	{
		static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
		// The emotion areas of the client's quadrant graph (centre x = valence, y = arousal).
		static readonly double[,] EmotionCentres = new double[,]
		{
			{ 0.55, 0.15 }, { -0.1, 0.7 }, { 0.8, 0.92 }, { 0.12, -0.5 }, { 0.85, -0.7 }, { 0.05, -0.85 }, { -0.75, 0.7 },
			{ -0.9, 0.95 }, { -0.47, 0.97 }, { -0.95, -0.25 }, { 0.27, 0.95 }, { 0.7, 0.67 }, { -0.1, -0.95 }, { -0.75, 0.29 }
		};
		static readonly double[] DifficultyExponent = { 0.7, 1.0, 1.4 };
		const double HistoryRate = 4.0;
		const double WeakEmotion = 0.5;	// an emotion below this strength is weak: sent as 0 unless weak emotions are included

		readonly Random rng;
		readonly List<double> hrHistory = new List<double>();
		readonly List<double> sclHistory = new List<double>();
		double historyClock, analysisClock, hrNoise, scr, nextScr, prevHeartRate;

		// inputs
		public double BreathTime = 7.5;
		public double HoldIn = 0.1, HoldOut = 0.1;
		public double ResonanceBreathTime = 10.0;
		public int Difficulty = 1;
		public double SclHigh, SclLow;
		public bool AutoCalibrate = true;
		public bool IncludeWeakEmotions;

		// state and outputs
		public double Time, PacerPhase, BreathPhase, BeatPhase, Relax = 0.4;
		public double Pacer, Breath, HeartRate = 72, HeartRateAverage = 72, HeartRateRange, Ecg, Bvp, BvpAmplitude = 45;
		public double Smoothness, PeakFraction, LfRatio, LfPower, HfPower, Scl = 9, SclShortTerm, SclMean = 9;
		public readonly List<KeyValuePair<double, double>> Spectrum = new List<KeyValuePair<double, double>>();
		public readonly List<double> EmotionStrengths = new List<double>();
		public readonly List<double> Beats = new List<double>();

		public Device(int seed)
		{
			rng = new Random(seed);
			nextScr = 10 + rng.NextDouble() * 20;
			// a minute of history, so that the analysis has data from the start
			for (int i = 0; i < 64 * 20; i++)
			{
				Step(0.05);
			}
			SclHigh = Scl;
			SclLow = Scl * 0.8;
			Beats.Clear();
		}

		double Gauss()
		{
			return Math.Sqrt(-2 * Math.Log(1 - rng.NextDouble())) * Math.Cos(2 * Math.PI * rng.NextDouble());
		}

		static double G(double x, double centre, double width)
		{
			double d = (x - centre) / width;
			return Math.Exp(-0.5 * d * d);
		}

		static double Clamp(double v, double lo, double hi)
		{
			return v < lo ? lo : (v > hi ? hi : v);
		}

		// Breath pacer: inhale, hold in, exhale, hold out.
		double PacerValue(double p)
		{
			double a = Math.Max(0.05, (1 - HoldIn - HoldOut) / 2);
			if (p < a) return 0.5 - 0.5 * Math.Cos(Math.PI * p / a);
			if (p < a + HoldIn) return 1;
			if (p < 2 * a + HoldIn) return 0.5 + 0.5 * Math.Cos(Math.PI * (p - a - HoldIn) / a);
			return 0;
		}

		public double ResonanceMatch
		{
			get { double d = (BreathTime - ResonanceBreathTime) / 1.8; return Math.Exp(-d * d); }
		}

		public double SclRanged
		{
			get { return SclHigh - SclLow > 0.001 ? Clamp((SclHigh - Scl) / (SclHigh - SclLow), 0, 1) : 0; }
		}

		public void Step(double dt)
		{
			Time += dt;
			double breathTime = Clamp(BreathTime, 2, 30);

			// pacer, and the person's breathing following it
			PacerPhase = (PacerPhase + dt / breathTime) % 1.0;
			Pacer = PacerValue(PacerPhase);
			double diff = PacerPhase - 0.03 - BreathPhase;
			diff -= Math.Round(diff);
			BreathPhase = (BreathPhase + dt / breathTime * (1 + 0.04 * Gauss()) + 0.6 * diff * dt + 1.0) % 1.0;
			Breath = PacerValue(BreathPhase);

			// relaxation drifts toward what the breathing allows
			double target = 0.3 + 0.6 * ResonanceMatch;
			Relax = Clamp(Relax + (target - Relax) * dt / 40.0 + 0.03 * Math.Sqrt(dt) * Gauss(), 0.05, 1);
			double coherence = ResonanceMatch * (0.4 + 0.6 * Relax);

			// heart rate: respiratory sinus arrhythmia plus irregular fluctuation
			hrNoise += -hrNoise * dt / 2.5 + 2.2 * Math.Sqrt(dt) * Gauss();
			double hr0 = 76 - 9 * Relax;
			double amplitude = 1.5 + 9 * coherence;
			prevHeartRate = HeartRate;
			HeartRate = Clamp(hr0 + amplitude * (2 * PacerValue((BreathPhase + 0.95) % 1.0) - 1) + hrNoise * (1.3 - coherence), 40, 160);
			HeartRateAverage += (HeartRate - HeartRateAverage) * dt / 20.0;

			// beats and waveforms
			BeatPhase += dt * HeartRate / 60.0;
			if (BeatPhase >= 1)
			{
				BeatPhase -= 1;
				Beats.Add(60.0 / HeartRate);	// the inter-beat interval in seconds
			}
			double p = BeatPhase;
			Ecg = Clamp(0.3 + 0.08 * G(p, 0.12, 0.025) - 0.08 * G(p, 0.25, 0.008) + 0.62 * G(p, 0.28, 0.01) - 0.12 * G(p, 0.31, 0.01) + 0.16 * G(p, 0.56, 0.05), 0, 1);
			BvpAmplitude = 35 + 30 * Relax - 5 * Breath;
			Bvp = Clamp(BvpAmplitude * (G(p, 0.45, 0.08) + 0.3 * G(p, 0.66, 0.06)) + 10, 0, 100);

			// skin conductance: tonic level falling with relaxation, phasic responses now and then
			nextScr -= dt;
			if (nextScr <= 0)
			{
				scr += (0.3 + rng.NextDouble()) * (1.3 - Relax);
				nextScr = 15 + rng.NextDouble() * 30;
			}
			scr -= scr * dt / 6.0;
			Scl = Clamp(11 - 4 * Relax + scr + 0.05 * Math.Sin(Time / 37.0), 0.5, 30);
			if (AutoCalibrate && Scl > SclHigh)
			{
				SclHigh = Scl;
			}

			historyClock += dt;
			if (historyClock >= 1 / HistoryRate)
			{
				historyClock -= 1 / HistoryRate;
				AddHistory(hrHistory, HeartRate, 256);
				AddHistory(sclHistory, Scl, 120);
				int n = Math.Min(40, hrHistory.Count);
				IEnumerable<double> recent = hrHistory.Skip(hrHistory.Count - n);
				HeartRateRange = recent.Max() - recent.Min();
				SclMean = sclHistory.Average();
				SclShortTerm = Math.Abs(Scl - SclMean);
			}
			analysisClock += dt;
			if (analysisClock >= 0.5)
			{
				analysisClock = 0;
				Analyse();
			}
		}

		static void AddHistory(List<double> history, double value, int max)
		{
			history.Add(value);
			if (history.Count > max)
			{
				history.RemoveAt(0);
			}
		}

		// Spectrum of the heart rate over the last minute; smoothness is the share of the power in the
		// strongest low-frequency peak (the heart rhythm following the breath).
		void Analyse()
		{
			int n = hrHistory.Count;
			if (n < 32)
			{
				return;
			}
			double mean = hrHistory.Average();
			double[] x = new double[n];
			for (int i = 0; i < n; i++)
			{
				double w = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (n - 1));
				x[i] = (hrHistory[i] - mean) * w;
			}
			double df = HistoryRate / n;
			int kmax = (int)(0.5 / df);
			double[] power = new double[kmax + 1];
			for (int k = 1; k <= kmax; k++)
			{
				double re = 0, im = 0, omega = 2 * Math.PI * k / n;
				for (int i = 0; i < n; i++)
				{
					re += x[i] * Math.Cos(omega * i);
					im -= x[i] * Math.Sin(omega * i);
				}
				power[k] = (re * re + im * im) / n;
			}
			double total = 0, lf = 0, hf = 0, other = 0;
			int peak = -1;
			for (int k = 1; k <= kmax; k++)
			{
				double f = k * df;
				if (f < 0.0033 || f > 0.4) continue;
				total += power[k];
				if (f >= 0.04 && f <= 0.26)
				{
					lf += power[k];
					if (peak < 0 || power[k] > power[peak]) peak = k;
				}
				else
				{
					other += power[k];
				}
				if (f > 0.15) hf += power[k];
			}
			double peakPower = 0;
			if (peak > 0)
			{
				int half = Math.Max(1, (int)Math.Round(0.015 / df));
				for (int k = Math.Max(1, peak - half); k <= Math.Min(kmax, peak + half); k++)
				{
					peakPower += power[k];
				}
			}
			PeakFraction = total > 0 ? Clamp(peakPower / total, 0, 1) : 0;
			LfRatio = other > 0 ? lf / other : 0;
			LfPower = total > 0 ? lf / total : 0;
			HfPower = total > 0 ? hf / total : 0;
			Smoothness = Math.Pow(PeakFraction, DifficultyExponent[Math.Max(0, Math.Min(2, Difficulty))]);

			double maxPower = power.Max();
			Spectrum.Clear();
			for (int k = 1; k <= kmax; k++)
			{
				Spectrum.Add(new KeyValuePair<double, double>(k * df, maxPower > 0 ? 256 * power[k] / maxPower : 0));
			}

			double valence = 2 * Smoothness - 1;
			double arousal = Arousal;
			EmotionStrengths.Clear();
			for (int i = 0; i < EmotionCentres.GetLength(0); i++)
			{
				double dx = valence - EmotionCentres[i, 0], dy = arousal - EmotionCentres[i, 1];
				double strength = Clamp(1 - Math.Sqrt(dx * dx + dy * dy) / 1.2, 0, 1);
				EmotionStrengths.Add(IncludeWeakEmotions || strength >= WeakEmotion ? strength : 0);
			}
		}

		double Arousal
		{
			get { return Clamp((Scl - SclMean) / Math.Max(0.5, SclMean) * 4 + (HeartRate - 70) / 25.0, -1, 1); }
		}

		// The value of a (non-spectral) measurement.
		public double Value(string id)
		{
			switch (id)
			{
				case "WDBVP": return Bvp;
				case "WDHRS": return HeartRate;
				case "WDHRA": return HeartRateAverage;
				case "WDHRR": return HeartRateRange;
				case "WDHRVLFP": return Smoothness;
				case "WDHRVLFPABS": return LfRatio;
				case "WDZ42": return PeakFraction;
				case "BREATHPACER": return Pacer;
				case "WDZ00SECONDSPERBREATH": return BreathTime;
				case "WDZ17": return BvpAmplitude;
				case "WDZ41": return BvpAmplitude;
				case "WDSCL": return Scl;
				case "WDSCLST": return SclShortTerm;
				case "WDSCLR": return SclRanged;
				case "WDZ18": return 2 * Smoothness - 1;
				case "WDZ19": return Arousal;
				case "WDZ20": return Clamp(Math.Abs(HeartRate - prevHeartRate) * 20, 0, 1);
				case "WDZ21": return Clamp(1 - (HeartRate - 40) / 80, 0, 1);
				case "WDZ22": return Clamp((HeartRate - 40) / 80, 0, 1);
				case "WDZ23": return Clamp(1 - Math.Abs(HeartRate - HeartRateAverage) / 15, 0, 1);
				case "WDZ25": return Clamp((Scl - SclMean) / 2 + 0.5, 0, 1);
				case "WDZ26": return Smoothness;
				case "WDZ27": return Clamp(1 - SclShortTerm, 0, 1);
				case "WDZ29": return Clamp(Scl / 30, 0, 1);
				case "WDZ31": return Clamp(1 - HeartRateRange / 30, 0, 1);
				case "WDZ32": return Clamp(HeartRateRange / 30, 0, 1);
				case "WDZ33": return LfPower;
				case "WDZ34": return HfPower;
				case "WDZ35": return LfPower > HfPower ? 1 : 0;
				case "WDZ39": return Clamp(2 * Smoothness - 1 + 0.2 * (Relax - 0.5), -1, 1);
			}
			return 0;
		}

		// A spectral measurement as the client's ParseSpectrum reads it: "x:y|x:y|", every x and every y of one
		// width (the client reuses its buffers and keeps a longer number's tail).
		public string SpectralValue(string id)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (id == "WDHRSPECTRAL")
			{
				foreach (KeyValuePair<double, double> kv in Spectrum)
				{
					sb.Append(kv.Key.ToString("0.0000", Inv)).Append(':').Append(Clamp(kv.Value, 0, 999).ToString("000.000", Inv)).Append('|');
				}
			}
			else if (id == "WDZ36")
			{
				for (int i = 0; i < EmotionStrengths.Count; i++)
				{
					sb.Append(i.ToString("00", Inv)).Append(':').Append(EmotionStrengths[i].ToString("0.000", Inv)).Append('|');
				}
			}
			return sb.ToString();
		}

		// The fast data packet (ServerData on the client).
		public string DataPacket(bool heartRateError)
		{
			return Protocol.DataPacket(new List<KeyValuePair<char, double>>
			{
				new KeyValuePair<char, double>(SVXml.ATT_BVP, Ecg),
				new KeyValuePair<char, double>(SVXml.ATT_HEART_RATE, Clamp((HeartRate - 40) / 80, 0, 1)),
				new KeyValuePair<char, double>(SVXml.ATT_ABS_HEART_RATE, HeartRate / 300.0),
				new KeyValuePair<char, double>(SVXml.ATT_HRV, Smoothness),
				new KeyValuePair<char, double>(SVXml.ATT_BREATH_PACER, Pacer),
				new KeyValuePair<char, double>(SVXml.ATT_SECONDS_PER_BREATH, BreathTime / 100.0),
				new KeyValuePair<char, double>(SVXml.ATT_HEART_RATE_ERROR, heartRateError ? 1 : 0),
				new KeyValuePair<char, double>(SVXml.ATT_METER_1, Breath),
				new KeyValuePair<char, double>(SVXml.ATT_METER_2, 0),
				new KeyValuePair<char, double>(SVXml.ATT_SCL, SclRanged),
			});
		}
	}
}
