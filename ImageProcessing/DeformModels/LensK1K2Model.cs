/*
 * Defines a holder for three radial coefficients and a deform model that scales a point's offset
 * from the image centre by 1 + k1·r² + k2·r⁴ + k3·r⁶. The model registers K1 to K3 in the
 * inherited parameter list and copies changed values into the fields Trans reads. The offset is
 * divided by fx before the polynomial and multiplied by it afterwards, and the result is placed
 * around LensCenter.
 */
using ImageProcessing.DeformationFilter;
using OpenTK;
using EvlaLin.Parameter;
using EvlaLin.Parameter.SaveObjects;
using System.Collections.Generic;

namespace ImageProcessing.DeformModels
{
    public class LensK1K2ModelParamters
    {

        public double K1 = 1.0;
        public double K2 = 1.0;
        public double K3 = 0;
        public override string ToString()
        {
            string output = "";


            output += "k1: " + K1.ToString("F6");
            output += " k2: " + K2.ToString("F6");
            output += " k3: " + K3.ToString("F6");
            return output;
        }

        public static LensK1K2ModelParamters GetDalsaLensModelParamters()
        {
            // These equal LensK1K2Model's initial k1..k3, so its default parameter list matches
            // its fields.
            return new LensK1K2ModelParamters { K1 = -0.209, K2 = 0.1206, K3 = 0.1982 };
        }
    }

    public class LensK1K2Model : DeformModelBase
    {
        /// <summary>
        /// Lens center.
        /// </summary>
        Vector2d lensCenter;

        RapidParameter parameterK1;
        RapidParameter parameterK2;
        RapidParameter parameterK3;
        double k1 = -0.209;
        double k2 = 0.1206;
        double k3 = 0.1982;
        double fx = 1075.7;
        double fy = 1076;

        public LensK1K2Model()
        {
            name = "LensK1K2Model";
            SetupParameters();
        }

        /// <summary>
        /// Without an argument the default set is used; the three entries range from -1 to 2 with
        /// five display decimals, each named after the model property it feeds.
        /// </summary>
        public static ParameterSaveList GetParameterSaveList(LensK1K2ModelParamters aLensModelParamters = null)
        {

            if (aLensModelParamters == null)
            {
                aLensModelParamters = LensK1K2ModelParamters.GetDalsaLensModelParamters();
            }

            var displayDecimalPlaces = 5;
            var valueMin = -1.0;
            var valueMax = 2.0;
            var list = new ParameterSaveList()
            {
                Name = nameof(LensK1K2Model),
                Parameters = new List<ParameterSaveBase>() {
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.K1, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensK1K2Model.K1), DisplayName = "k1", IsSettable = true },
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.K2, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensK1K2Model.K2), DisplayName = "k2", IsSettable = true },
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.K3, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensK1K2Model.K3), DisplayName = "k3", IsSettable = true },
                }
            };
            return list;
        }

        void SetupParameters()
        {
            parameterList.Name = name;
            parameterList.AddParameterSaveList(GetParameterSaveList());



            // Lookups by nameof match the PropertyName values from GetParameterSaveList, so the
            // list must be added before these calls.
            parameterK1 = parameterList.GetParameterByName(nameof(K1));
            parameterK2 = parameterList.GetParameterByName(nameof(K2));
            parameterK3 = parameterList.GetParameterByName(nameof(K3));

            foreach (var item in parameterList.Parameters)
            {
                item.PropertyChanged += PropertyChanged;
            }



        }

        public double K1
        {
            get { return k1; }
            set { k1 = value; }
        }

        public double K2
        {
            get { return k2; }
            set { k2 = value; }
        }
        public double K3
        {
            get { return k3; }
            set { k3 = value; }
        }

        public Vector2d LensCenter
        {
            get { return lensCenter; }
            set { lensCenter = value; }
        }

        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Senders are matched by reference; fx is not a parameter and keeps its initial value.
            if (sender == parameterK1)
                K1 = parameterK1.ValueDouble;
            else if (sender == parameterK2)
                K2 = parameterK2.ValueDouble;
            else if (sender == parameterK3)
                K3 = parameterK3.ValueDouble;
        }



        public override Vector2d Trans(Vector2d aDstPoint, Vector2d aDstSize)
        {

            var center = aDstSize * 0.5;
            // Example: size (2000,1000) and point (2075.7,500) give vStart (1,0), r² = 1, c = 1 −
            // 0.209 + 0.1206 + 0.1982 = 1.1098, and output lensCenter + (1193.81,0).
            var vStart = (aDstPoint - center) / fx;


            var r2 = vStart.LengthSquared;
            var r4 = r2 * r2;
            var r6 = r4 * r2;


            double c = 1 + k1 * r2 + k2 * r4 + k3 * r6;
            return lensCenter + vStart * c * fx;

        }

        public override Vector2d InvTrans(Vector2d aSrcPoint, Vector2d aSrcSize)
        {
            return aSrcPoint;

        }

        /// <summary>
        /// Three decimals here against six in the holder's ToString; this version also appends
        /// LensCenter.
        /// </summary>
        public override string ToString()
        {
            string output = "";


            output += "k1: " + k1.ToString("F3");
            output += " k2: " + k2.ToString("F3");
            output += " k3: " + k3.ToString("F3");
            output += " [Center: " + lensCenter.X.ToString("F3") + "," + lensCenter.Y.ToString("F3") + "]";
            return output;
        }
    }
}
