/*
 * Shows a float or double image array in a new tabbed image form titled with the given text. The
 * tab, the image and the zoom fit are set inside Async.UI on the form, in that order. An array
 * rejected by the null checks opens no form.
 */
using CodeToast;
using EvlaLin.MathAndStats;
using RapidGui.Forms;
using RapidGui.HelperClasses;

namespace RapidGui
{

    public static class DebugVisualizers
    {

        public static void ShowArrayF(ArrayF arrayF, string aTitle)
        {
            if (!ArrayF.IsNull(arrayF))
            {
                RapidFormImageTabbed theForm = FormHelper.StartForm(aTitle);
                Async.UI(() =>
                {
                    theForm.TheImageControl.AddImageTab(aTitle, null);
                    theForm.ImageF = arrayF;
                    theForm.TheImageControl.FitZoom();
                }, theForm, true);
            }
        }


        public static void ShowArrayD(ArrayD arrayD, string aTitle)
        {
            if (arrayD != null)
            {
                // The double array is converted to float first, so both methods hand the form an
                // ArrayF.
                ArrayF arrayF = ArrayD.ToArrayF(arrayD);
                RapidFormImageTabbed theForm = FormHelper.StartForm(aTitle);
                Async.UI(() =>
                {
                    theForm.TheImageControl.AddImageTab(aTitle, null);
                    theForm.ImageF = arrayF;
                    theForm.TheImageControl.FitZoom();
                }, theForm,true);
            }
        }
    }
}
