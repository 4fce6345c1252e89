using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using WELBEZAPayment;

namespace RentaTia
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private WELBEZAPaymentPlugin plugin;

        public MainWindow()
        {
            InitializeComponent();

            try
            {
                // The plugin is created late-bound from its COM class id, so it must be registered
                // on the machine; otherwise GetTypeFromCLSID or CreateInstance throws and the
                // catch leaves plugin null and turns the buttons off.
                Type pluginType = Type.GetTypeFromCLSID(new System.Guid("59556F72-2399-478E-83DA-D117C32E33BD"));
                plugin = (WELBEZAPaymentPlugin)Activator.CreateInstance(pluginType);
                plugin.loglevel = 2;
                showconfig();
            }
            catch
            {
                Res.Content = "Ошибка создания объекта";
                foreach (Button button in ((Grid)Content).Children.OfType<Button>())
                {
                    button.IsEnabled = false;
                }
            }
        }
        private void showconfig()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Настройки: Порт=");
            sb.Append(plugin.portname);
            sb.Append(" Таймаут=");
            sb.Append(plugin.timeout);

            Res.Content = sb;
        }

        private bool readnumber(TextBox box, out int value)
        {
            if (int.TryParse(box.Text, out value))
            {
                return true;
            }
            Res.Content = "Введите целое число";
            return false;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Protocol is read on every open, so a change in the protocol box only takes effect
            // after the next open. Non-numeric text is reported and open is not called.
            if (!readnumber(ProtocolInp, out int protocol))
            {
                return;
            }
            plugin.protocol = protocol;

            int res = plugin.open();
            Res.Content = plugin.geterrstr(res);
            
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            plugin.close();

            Res.Content = "";
        }

        private void Payment_Click(object sender, RoutedEventArgs e)
        {
            string RRN = "";
            string Auth = "";

            // Amount and check must be whole integers; empty or non-numeric text is reported here,
            // before the plugin is touched.
            if (!readnumber(AmountInp, out int amt) || !readnumber(CheckInp, out int check))
            {
                return;
            }

            plugin.cashier = CashierInp.Text;

            int res = plugin.payment(amt, check, ref RRN, ref Auth);

            AuthInp.Text = Auth;
            RRNInp.Text = RRN;

            Res.Content = plugin.geterrstr(res);
        }
        private void Refund_Click(object sender, RoutedEventArgs e)
        {
            string RRN = "";
            // A refund sends the authorization code currently in the box, which a previous payment
            // fills in; the box is then overwritten with what the plugin returns.
            string Auth = AuthInp.Text;

            if (!readnumber(AmountInp, out int amt) || !readnumber(CheckInp, out int check))
            {
                return;
            }

            plugin.cashier = CashierInp.Text;

            int res = plugin.refund(amt, check, ref RRN, ref Auth);

            AuthInp.Text = Auth;
            RRNInp.Text = RRN;

            Res.Content = plugin.geterrstr(res);
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A cancellation sends the RRN currently in the box, filled in by a previous
            // operation.
            string RRN = RRNInp.Text;
            string Auth = "";

            if (!readnumber(AmountInp, out int amt) || !readnumber(CheckInp, out int check))
            {
                return;
            }

            plugin.cashier = CashierInp.Text;

            int res = plugin.cancel(amt, check, ref RRN, ref Auth);

            AuthInp.Text = Auth;
            RRNInp.Text = RRN;

            Res.Content = plugin.geterrstr(res);
        }
        private void Config_Click(object sender, RoutedEventArgs e)
        {
            plugin.config();

            showconfig();
        }

        private void EOD_Click(object sender, RoutedEventArgs e)
        {
            int res = plugin.eod();
            Res.Content = plugin.geterrstr(res);
        }

        private void GetInfo_Click(object sender, RoutedEventArgs e)
        {

            // req is passed by ref, but only the returned value is shown; any change the plugin
            // makes to req is not displayed.
            string req = InfoName.Text;
            InfoValue.Text = plugin.getinfo(ref req);


        }
    }
}
