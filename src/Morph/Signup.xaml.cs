/*
 * Posts the entered name and password as a form to the gallery's sign-up service. On a reply of
 * exactly OK, it records the login in isolated storage and on the running App, then closes with a
 * true result. PopupSignupDialog resets the status text and the OK button before each showing. OK
 * stays disabled from the click until the asynchronous reply arrives, so only one request runs at
 * a time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Morph
{
    /// <summary>
    /// The sign-up dialog. An account made on the gallery is stored where DetectionLoginState and
    /// DetectionUserLoginState read it (LoginState.txt: True; Data.txt: UserName=NAME;), and from
    /// then on the GIFs carry no watermark.
    /// </summary>
    public partial class Signup : ChildWindow
    {
        public Signup()
        {
            InitializeComponent();
        }

        public void PopupSignupDialog()
        {
            SignupState.Text = "";
            SignupOKButton.IsEnabled = true;
            this.Show();
        }

        private void SignupOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Empty fields are refused with no request sent; a name made only of spaces passes, as
            // only the length is tested.
            if (UserNameBox.Text.Length == 0 || PasswordBox1.Password.Length == 0)
            {
                SignupState.Text = "Please enter a user name and a password.";
                return;
            }
            SignupOKButton.IsEnabled = false;
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += new UploadStringCompletedEventHandler(client_UploadStringCompleted);
            // Escaping keeps an & or = typed in either field from splitting the form: a name a&b
            // is sent as a%26b.
            string strData = "name=" + Uri.EscapeDataString(UserNameBox.Text) + "&password=" + Uri.EscapeDataString(PasswordBox1.Password);
            client.UploadStringAsync(new Uri("http://www.facegallery.example/testing/signup.php", UriKind.Absolute), "POST", strData);
        }

        private void client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            SignupOKButton.IsEnabled = true;
            // Any reply other than exactly OK is a failure, and the reply's own text is shown to
            // the user; a transport error shows its message instead.
            if (e.Error != null || e.Result != "OK")
            {
                SignupState.Text = "Sign up failed: " + (e.Error != null ? e.Error.Message : e.Result);
                return;
            }
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream("LoginState.txt", FileMode.Create, isoStore)))
                {
                    sw.Write("True");
                }
                using (StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream("Data.txt", FileMode.Create, isoStore)))
                {
                    // The name is read from the box when the reply arrives, not when OK was
                    // clicked, and the box stays editable in between.
                    sw.Write("UserName=" + UserNameBox.Text + ";");
                }
            }
            App app = Application.Current as App;
            app.App_LoginState = true;
            app.App_Logobitmap = null;
            (app.RootVisual as MainPage).strUserName = UserNameBox.Text;
            this.DialogResult = true;
        }

        private void SignupCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
