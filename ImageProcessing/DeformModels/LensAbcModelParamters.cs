/*
 * Defines a plain holder for four polynomial lens coefficients and a deform model that applies
 * them as a radial scale around the image centre. The model registers its coefficients in the
 * inherited parameter list and listens for changes, copying each new value into the field that
 * Trans and InvTrans read. Trans scales a point's offset by a cubic in its normalized radius and
 * InvTrans solves for that radius numerically, so both must see the same size and LensCenter to be
 * inverses.
 */
using System;
using System.Collections.Generic;
using ImageProcessing.DeformationFilter;
using OpenTK;
using EvlaLin.Parameter;
using EvlaLin.Parameter.SaveObjects;

namespace ImageProcessing.DeformModels
{
    public class LensAbcModelParamters
    {
        /// <summary>
        /// All zero with D = 1 makes the radial scale factor 1 at every radius.
        /// </summary>
        public double A = 0;
        public double B = 0;
        public double C = 0;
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
            // These are the values LensAbcModel's fields start with, so a model and its default
            // parameter list agree before any change.
            var lensModelParamters = new LensAbcModelParamters();
            lensModelParamters.A = -0.00448;
            lensModelParamters.B = 0.01702;
            lensModelParamters.C = 0.00565;
            lensModelParamters.D = 1.0;
            return lensModelParamters;
        }
    }

    public class LensAbcModel : DeformModelBase
    {
        /// <summary>
        /// Lens center.
        /// </summary>
        Vector2d lensCenter;

        RapidParameter parameterA;
        RapidParameter parameterB;
        RapidParameter parameterC;
        RapidParameter parameterD;
        double a = -0.00448;
        double b = 0.01702;
        double c = 0.00565;
        double d = 1.0;

        public LensAbcModel()
        {
            name = "LensAbcModel";
            SetupParameters();
        }

        /// <summary>
        /// Without an argument the default set is used; every entry is settable with range -1 to 2
        /// and five display decimals, and its PropertyName is the model property it feeds.
        /// </summary>
        public static ParameterSaveList GetParameterSaveList(LensAbcModelParamters aLensModelParamters = null)
        {
            if (aLensModelParamters == null)
            {
                aLensModelParamters = LensAbcModelParamters.GetDalsaLensModelParamters();
            }

            var displayDecimalPlaces = 5;
            var valueMin = -1.0;
            var valueMax = 2.0;
            var list = new ParameterSaveList()
            {
                Name = nameof(LensAbcModel),
                Parameters = new List<ParameterSaveBase>() {
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.A, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensAbcModel.A), DisplayName = "a", IsSettable = true },
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.B, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensAbcModel.B), DisplayName = "b", IsSettable = true },
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.C, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensAbcModel.C), DisplayName = "c", IsSettable = true },
                        new ParameterSaveDouble { DoubleDisplayDecimalPlaces = displayDecimalPlaces, Value = aLensModelParamters.D, ValueMin = valueMin, ValueMax = valueMax, PropertyName = nameof(LensAbcModel.D), DisplayName = "d", IsSettable = true },
                }
            };
            return list;
        }

        void SetupParameters()
        {
            parameterList.Name = name;
            parameterList.AddParameterSaveList(GetParameterSaveList());

            // Lookups use the property names, which are also the PropertyName values from
            // GetParameterSaveList, so the list must be added first.
            parameterA = parameterList.GetParameterByName(nameof(A));
            parameterB = parameterList.GetParameterByName(nameof(B));
            parameterC = parameterList.GetParameterByName(nameof(C));
            parameterD = parameterList.GetParameterByName(nameof(D));

            // Every parameter in the list is subscribed; the handler ignores senders other than
            // the four stored above.
            foreach (var item in parameterList.Parameters)
            {
                item.PropertyChanged += PropertyChanged;
            }
        }

        public double A
        {
            get { return a; }
            set { a = value; }
        }

        public double B
        {
            get { return b; }
            set { b = value; }
        }

        public double C
        {
            get { return c; }
            set { c = value; }
        }

        public double D
        {
            get { return d; }
            set { d = value; }
        }

        public Vector2d LensCenter
        {
            get { return lensCenter; }
            set { lensCenter = value; }
        }

        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Senders are matched by reference, and any property change on a parameter recopies
            // its value whatever the changed property name.
            if (sender == parameterA)
                A = parameterA.ValueDouble;
            else if (sender == parameterB)
                B = parameterB.ValueDouble;
            else if (sender == parameterC)
                C = parameterC.ValueDouble;
            else if (sender == parameterD)
                D = parameterD.ValueDouble;
        }

        /// <summary>
        /// This scales the radius around the image centre by a*r³ + b*r² + c*r + d, with r measured
        /// in units of half the shorter image side, and places the result around lensCenter.
        /// </summary>
        public override Vector2d Trans(Vector2d aDstPoint, Vector2d aDstSize)
        {
            // Example: size (200,100) gives norm 50; point (150,50) gives vStart (1,0), r = 1,
            // factor a+b+c+d = 1.01819 with the initial fields, and output lensCenter + (50.91,0).
            var norm = Math.Min(aDstSize.X, aDstSize.Y) * 0.5;
            var vStart = (aDstPoint - aDstSize * 0.5) / norm;
            var r = vStart.Length;

            return lensCenter + vStart * (((a * r + b) * r + c) * r + d) * norm;
        }

        /// <summary>
        /// Newton steps solve r * (a*r³ + b*r² + c*r + d) = rSrc for the undistorted radius r, so
        /// InvTrans(Trans(p)) gives p back.
        /// </summary>
        public override Vector2d InvTrans(Vector2d aSrcPoint, Vector2d aSrcSize)
        {
            var norm = Math.Min(aSrcSize.X, aSrcSize.Y) * 0.5;
            var vSrc = (aSrcPoint - lensCenter) / norm;
            var rSrc = vSrc.Length;

            // Each step subtracts f(r)/f'(r), with f' = 4a·r³ + 3b·r² + 2c·r + d. For rSrc =
            // 1.01819 and the initial fields, the first step already gives r ≈ 1.00003, near the r
            // = 1 Trans started from. Twenty steps are always taken, with no convergence test.
            var r = rSrc;
            for (int i = 0; i < 20; i++)
                r -= ((((a * r + b) * r + c) * r + d) * r - rSrc) / (((4 * a * r + 3 * b) * r + 2 * c) * r + d);

            // A zero radius would divide by rSrc, so a point at lensCenter maps straight to the
            // image centre.
            return aSrcSize * 0.5 + (rSrc > 0 ? vSrc * (r / rSrc) * norm : Vector2d.Zero);
        }
    }
}
