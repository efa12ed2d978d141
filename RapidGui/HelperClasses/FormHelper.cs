/*
 * Tracks open forms and starts new ones. Forms enter StartedForms through AddFormToList and leave
 * it from their FormClosed event, and every change is made under FormListLock. Each message-loop
 * starter creates a form on a new STA thread running Application.Run, waits until the form exists
 * there and registers it. It then passes the form's setup to CodeToast.Async.UI together with that
 * form. StartForm(Control, string) instead builds and shows its form on the calling thread.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace RapidGui.HelperClasses
{
    public static class FormHelper
    {
        public static readonly List<Form> StartedForms = new List<Form>();
        public static void CloseAllStartedForms()
        {
            // Closing a form fires FormClosed, which removes it from StartedForms, so the loop
            // runs over this copy and the lock is not held while forms close.
            List<Form> tmpList = new List<Form>();
            lock (FormListLock)
            {
                tmpList.AddRange(StartedForms);
            }

            foreach (var aForm in tmpList)
            {
                if (aForm != null && !aForm.IsDisposed)
                {
                    CodeToast.Async.UI(() => {
                        aForm.Close();
                    }, aForm, false);
                }
            }
        }

        private static readonly object FormListLock = new object();
        private static void AForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            var aForm = sender as Form;
            if (aForm != null)
            {
                lock (FormListLock)
                {
                    if (StartedForms.Contains(aForm))
                        StartedForms.Remove(aForm);
                }
            }
        }

        /// <summary>
        /// Adding the same form twice gives two entries and two handlers, and each handler run
        /// removes one entry.
        /// </summary>
        public static void AddFormToList(Form aForm)
        {
            lock (FormListLock)
            {
                StartedForms.Add(aForm);
            }
            aForm.FormClosed += AForm_FormClosed;
        }

        public static Forms.RapidFormImageTabbed StartForm(string aName)
        {
            Forms.RapidFormImageTabbed tempForm = null;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                // tempForm is set on the new thread before Application.Run starts that thread's
                // message loop, and the form then belongs to that thread.
                System.Windows.Forms.Application.Run(tempForm = new Forms.RapidFormImageTabbed(false, false));
            });
            // Windows Forms needs a single-threaded apartment, and the apartment can only be set
            // before Start.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();

            // Busy-waits until the new thread has created the form and its handle and owns it;
            // nothing can be invoked on it before that.
            while (tempForm == null || !tempForm.InvokeRequired)
                System.Threading.Thread.Sleep(10);

            AddFormToList(tempForm);

            CodeToast.Async.UI(() => {
                while (tempForm == null || !tempForm.IsHandleCreated)
                    System.Threading.Thread.Sleep(10);

                tempForm.Text = aName;
                tempForm.TheImageControl.CloseAllTabs();
                tempForm.Show();
            }, tempForm, false);

            // The new thread owns the returned form, so callers have to marshal any access to it.
            return tempForm;
        }

        public static Form StartFormInNewMessageLoop(Control aControl, string aName)
        {
            // The form size defaults to 1000 by 800.
            return StartFormInNewMessageLoop(aControl, aName, new System.Drawing.Size(1000, 800));
        }
        public static Form StartFormInNewMessageLoop(Control aControl, string aName, System.Drawing.Size aSize)
        {
            Form aForm = null;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                System.Windows.Forms.Application.Run(aForm = new Form());
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();

            while (aForm == null || !aForm.InvokeRequired)
                System.Threading.Thread.Sleep(10);

            AddFormToList(aForm);

            CodeToast.Async.UI(() => {
                while (aForm == null || !aForm.IsHandleCreated)
                    System.Threading.Thread.Sleep(10);

                aForm.Text = aName;
                aForm.Controls.Add(aControl);
                aForm.Size = aSize;
                aForm.Show();
            }, aForm, false);

            return aForm;
        }

        public static Form StartForm(Control aControl, string aName)
        {
            // This form is created on the caller's thread and depends on the caller's message
            // loop.
            var ret = new Form();
            ret.Text = aName;
            AddFormToList(ret);

            ret.Controls.Add(aControl);
            ret.Show();

            return ret;
        }
    }
}
