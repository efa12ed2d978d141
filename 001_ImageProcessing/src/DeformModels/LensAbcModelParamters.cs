using OpenTK;
using EvlaLin.Parameter;
using EvlaLin.Parameter.SaveObjects;

namespace ImageProcessing.DeformModels
{
    public class LensAbcModelParamters
    {
        public double A = 0;
        public double B = 0;
        public double C = 0;
        /// <summary>
        /// With the defaults A, B and C set to 0 and D set to 1, the model has no distortion.
        /// </summary>
        public double D = 1.0;

        public override string ToString()
        {
            string output = "";


            output += "a: " + A.ToString("F6");
            output += " b: " + B.ToString("F6");
            output += " c: " + C.ToString("F6");
            output += " d: " + D.ToString("F6");
            return output;
        }

        public static LensAbcModelParamters GetDalsaLensModelParamters()
        {
            var lensModelParamters = new LensAbcModelParamters();
            lensModelParamters.A = -0.00448;
            lensModelParamters.B = 0.01702;
            lensModelParamters.C = 0.00565;
            lensModelParamters.D = 1.0;
            return lensModelParamters;
        }
    }
}
