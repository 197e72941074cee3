using System;
using System.Collections.Generic;

namespace DiffAmpCalc.Models
{
    /// <summary>
    /// Maintains data for power consumption presentation.
    /// </summary>
    public class PowerConsumption
    {
        /// <summary>
        /// Supply power computed from supply voltages and supply current.
        /// </summary>
        public double Po;
        /// <summary>
        /// Total power consumption sourced from positive supply.
        /// </summary>
        public double Pplus;
        /// <summary>
        /// Total power consumption sourced from negative supply.
        /// </summary>

        public double Pminus;
        /// <summary>
        /// Positive supply current.
        /// </summary>
        public double Iplus;
        /// <summary>
        /// Negative supply current.
        /// </summary>
        public double Iminus;
        /// <summary>
        /// Power units, 10^n - mW=-3, W=0.
        /// </summary>
        public int Punits;
        /// <summary>
        /// Current units (10^n) - mA=-3, A=0.
        /// </summary>
        public int Iunits;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PowerConsumption()
        {
            // Fields start at zero so a failed or empty Compute still returns a usable object with
            // zero power and current.
            Po = 0;
            Pplus = 0;
            Pminus = 0;
            Iplus = 0;
            Iminus = 0;
            // Units default to milli (10^-3), so values are presented in mW and mA unless a caller
            // changes them.
            Punits = -3;
            Iunits = -3;
        }

        /// <summary>
        /// Compute root mean square of input sample.
        /// </summary>
        /// <param name="samples"></param>
        /// <returns></returns>
        private static double RMS(List<double> samples)
        {
            double x = 0.0;
            // An empty list returns 0 instead of dividing by a zero count and producing NaN.
            if(samples.Count == 0)
            {
                return 0.0;
            }
            foreach(double val in samples)
            {
                x += val * val;
            }
            return Math.Sqrt(x / samples.Count);
        }
        /// <summary>
        /// Find maximum sample in input sample.
        /// </summary>
        /// <param name="samples"></param>
        /// <returns></returns>
        private static double MaxSample(List<double> samples)
        {
            if(samples.Count == 0)
            {
                return 0.0;
            }
            // Starting from double.MinValue lets an all-negative list still report its largest
            // value.
            double max = double.MinValue;
            foreach(double val in samples)
            {
                if(val > max)
                {
                    max = val;
                }
            }
            return max;
        }
        /// <summary>
        /// Compute power consumptions and supply currents, and add supply power.
        /// </summary>
        /// <param name="rlp">Positive side load resistance.</param>
        /// <param name="rln">Negative side load resistance.</param>
        /// <param name="vRef">Reference common mode voltage.</param>
        /// <param name="rF">Feedback resistance from output to negative side.</param>
        /// <param name="iSupply">Power supply current.</param>
        /// <param name="vCC">Positive supply voltage.</param>
        /// <param name="vEE">Negative supply voltage.</param>
        /// <param name="Vp">Input to positive side.</param>
        /// <param name="Vn">Input to negative side.</param>
        /// <param name="VoutP">Output from positive side.</param>
        /// <param name="VoutN">OutPut from negative side.</param>
        /// <returns></returns>
        public static PowerConsumption Compute(double rlp, double rln, double vRef, double rF, double iSupply, double vCC, double vEE, 
            double[] Vp, double[] Vn, double[] VoutP, double[] VoutN)
        {
            PowerConsumption result = new PowerConsumption();
            try
            {
                double Vtoppos = 0;
                double Vbotpos = 0;
                double VtoppRMS = 0;
                double VbotpRMS = 0;
                double VtopnRMS = 0;
                double VbotnRMS = 0;
                double VlnetpRMS = 0;
                double VlnetnRMS = 0;
                double VlnebpRMS = 0;
                double VlnebnRMS = 0;
                double ILpkAmp = 0;
                double ILnkAmp = 0;
                double ILefftAmp = 0;
                double ILeffbAmp = 0;
                double ILefftdt = 0;
                double ILeffbdt = 0;
                double ILptAmp = 0;
                double ILpbAmp = 0;
                double ILntAmp = 0;
                double ILnbAmp = 0;
                // lastIndex is one less than the sample count. Index 0 is never visited, and each
                // squared term is divided by lastIndex, so the sums are mean squares over samples
                // 1..lastIndex. For example, 101 samples give lastIndex = 100.
                int lastIndex = VoutP.Length - 1;
                // Vp, Vn and VoutN are indexed up to lastIndex as well, so they must be at least as
                // long as VoutP. A shorter array throws, and the catch then returns the partly
                // filled result.
                for(int i = 1; i <= lastIndex; ++i)
                {
                    // Output swing is measured from vRef, so positive and negative halves are
                    // split around the reference voltage rather than ground.
                    double Vop = VoutP[i] - vRef;
                    double Von = VoutN[i] - vRef;
                    double linep = VoutP[i] - Vn[i];
                    double linen = VoutN[i] - Vp[i];
                    
                    //positive RMS values
                    if (Vop > 0)
                    {
                        // ILpkAmp keeps its last assigned value across iterations. The running
                        // maximum below is taken over the current samples where the output was
                        // above vRef.
                        ILpkAmp = Vop / rlp;
                        VtoppRMS += Vop * Vop / lastIndex;
                        // This is the voltage left across the top device while the output sits at
                        // Vop above vRef. With vCC = 5, vRef = 1 and Vop = 2, the headroom is 2 V.
                        VtopnRMS += (vCC - Vop- vRef) * (vCC - Vop - vRef) / lastIndex;
                    }
                    if (Von > 0)
                    {
                        ILpkAmp = Von / rln;
                        VtoppRMS += Von * Von / lastIndex;
                        VtopnRMS += (vCC - Von - vRef) * (vCC - Von - vRef)/ lastIndex;
                    }
                    //negative RMS values
                    if (Vop < 0)
                    {
                        ILnkAmp = -Vop / rlp;
                        VbotpRMS += Vop * Vop / lastIndex;
                        VbotnRMS += (Vop + vRef - vEE) * (Vop + vRef - vEE) / lastIndex;
                    }
                    if (Von < 0)
                    {
                        ILnkAmp = -Von / rln;
                        VbotpRMS += Von * Von / lastIndex;
                        VbotnRMS += (Von + vRef - vEE) * (Von + vRef - vEE) / lastIndex;
                    }
                    //current negative/positive values
                    Vtoppos = Math.Max(Vtoppos, ILpkAmp);
                    Vbotpos = Math.Max(Vbotpos, ILnkAmp);
                    //positive RMS values
                    if (linep > 0)
                    {
                        // linep is the drop from the output to the opposite input, so this is the
                        // current through the feedback resistor rF.
                        ILptAmp = linep / rF;
                        VlnetpRMS += linep * linep / lastIndex;
                        VlnetnRMS += (vCC - VoutP[i]) * (vCC - VoutP[i]) / lastIndex;
                    }
                    if (linen > 0)
                    {
                        ILptAmp = linen / rF;
                        VlnetpRMS += linen * linen / lastIndex;
                        VlnetnRMS += (vCC - VoutN[i]) * (vCC - VoutN[i]) / lastIndex;
                    }
                    //negative RMS values
                    if (linep < 0)
                    {
                        ILpbAmp = -linep / rF;
                        VlnebpRMS += linep * linep / lastIndex;
                        VlnebnRMS += (VoutP[i] - vEE) * (VoutP[i] - vEE) / lastIndex;
                    }
                    if (linen < 0)
                    {
                        ILpbAmp = -linen / rF;
                        VlnebpRMS += linen * linen / lastIndex;
                        VlnebnRMS += (VoutN[i] - vEE) * (VoutN[i] - vEE) / lastIndex;
                    }
                    if(linep == 0)
                    {
                        VlnetnRMS += (vCC - VoutP[i]) * (vCC - VoutP[i]) / lastIndex;
                    }
                    // These two branches test linep and Von at exactly zero, so they only
                    // contribute on samples that land exactly on those values.
                    if(Von == 0)
                    {
                        VbotnRMS += (VoutN[i] - vEE) * (VoutN[i] - vEE) / lastIndex;
                    }
                    //negative/positive values
                    ILntAmp = Math.Max(ILntAmp, ILptAmp);
                    ILnbAmp = Math.Max(ILnbAmp, ILpbAmp);
                }
                //Calculate true RMS values
                VtoppRMS = Math.Sqrt(VtoppRMS) / rlp;
                VbotpRMS = Math.Sqrt(VbotpRMS) / rln;
                VtopnRMS = Math.Sqrt(VtopnRMS);
                VbotnRMS = Math.Sqrt(VbotnRMS);
                // Power is estimated as RMS current times the RMS headroom voltage across the
                // output device.
                ILefftdt = VtoppRMS * VtopnRMS;
                ILeffbdt = VbotpRMS * VbotnRMS;
                VlnetpRMS = Math.Sqrt(VlnetpRMS) / rF;
                VlnebpRMS = Math.Sqrt(VlnebpRMS) / rF;
                VlnetnRMS = Math.Sqrt(VlnetnRMS);
                VlnebnRMS = Math.Sqrt(VlnebnRMS);
                ILefftAmp = VlnetpRMS * VlnetnRMS;
                ILeffbAmp = VlnebpRMS * VlnebnRMS;
                //organize all the results together
                result.Po = (vCC - vEE) * iSupply;
                result.Pplus = ILefftdt + ILefftAmp;
                result.Pminus = ILeffbdt + ILeffbAmp;
                // Supply current is the peak load current plus the peak feedback current plus the
                // quiescent current.
                result.Iplus = Vtoppos + ILntAmp + iSupply;
                result.Iminus = Vbotpos + ILnbAmp + iSupply;
            }
            catch(Exception)
            {
            }
            return result;
        }
    }
}
