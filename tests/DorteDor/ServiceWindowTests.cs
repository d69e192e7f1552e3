using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using global::DorteDor;
using global::DorteDor.ServiceWindow;
using Xunit;

namespace Tests.DorteDor
{
    [Collection("DorteDor")]
    public class ServiceWindowTests
    {
        /// <summary>
        /// Fills the login: the access code for a level (level 1..5, as ServiceWindowLogin checks it),
        /// then the SQL Server data of the stand-in. False when the code of this key has no 4 digits.
        /// </summary>
        internal static bool Anmelden(Form login, int level, string database)
        {
            TextBox code = FormDriver.Find<TextBox>(login, "TextSecurityCode");
            if (code.Visible)
            {
                int key = int.Parse(FormDriver.Find<Label>(login, "LabelHeader").Text.Substring("Schlüssel: 2".Length));
                int wert = ((key + 719) * (30 + level)) % 9811;
                if (wert < 1000) { login.Close(); return true; }
                code.Text = wert.ToString();
                FormDriver.Find<Button>(login, "ButtonCheckSecurityCode").PerformClick();
                return false;
            }
            var builder = new SqlConnectionStringBuilder(SqlServerStandIn.ConnectionString(database));
            FormDriver.Find<RadioButton>(login, "RadioButtonSQL").Checked = true;
            FormDriver.Find<TextBox>(login, "TextServer").Text = builder.DataSource;
            FormDriver.Find<TextBox>(login, "TextDatabaseName").Text = builder.InitialCatalog;
            FormDriver.Find<TextBox>(login, "TextUser").Text = builder.UserID;
            FormDriver.Find<TextBox>(login, "TextPassword").Text = builder.Password;
            FormDriver.Later(login, () => FormDriver.Find<Button>(login, "ButtonStart").PerformClick());
            return true;
        }

        internal static void Kontakte(string database)
        {
            using (var c = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                c.Open();
                new SqlCommand("CREATE TABLE [Contacts] ([GUID] uniqueidentifier, [FirstName] nvarchar(50), [LastName] nvarchar(50), [Phone] nvarchar(30))", c).ExecuteNonQuery();
                foreach (string[] k in new[] { new[] { "Anna", "Berger", "0664 1234567" }, new[] { "Max", "Huber", "0676 7654321" } })
                {
                    var insert = new SqlCommand("INSERT INTO [Contacts] ([GUID], [FirstName], [LastName], [Phone]) VALUES (@g, @v, @n, @t)", c);
                    insert.Parameters.AddWithValue("@g", System.Guid.NewGuid());
                    insert.Parameters.AddWithValue("@v", k[0]);
                    insert.Parameters.AddWithValue("@n", k[1]);
                    insert.Parameters.AddWithValue("@t", k[2]);
                    insert.ExecuteNonQuery();
                }
            }
            // the stand-in refuses a second login to a database while a pooled session holds it
            SqlConnection.ClearAllPools();
        }

        [Fact]
        public void Servicefenster_Zugangscode_falsch_und_richtig_dann_UPDATE_und_SELECT()
        {
            UiThread.Run(() =>
            {
                Kontakte("DorteDorService");
                using (var start = new frmStart())
                {
                    start.Show();
                    Button oeffnen = FormDriver.Find<Button>(start, "btnServiceWindow");

                    string meldung = null;
                    FormDriver.Run(() => oeffnen.PerformClick(), form =>
                    {
                        if (form is ServiceWindowLogin)
                        {
                            FormDriver.Find<TextBox>(form, "TextSecurityCode").Text = "9999";
                            FormDriver.Later(form, () => FormDriver.Find<Button>(form, "ButtonCheckSecurityCode").PerformClick());
                            return true;
                        }
                        meldung = FormDriver.MessageText(form);
                        form.Close();
                        return true;
                    });
                    Assert.Equal("Fehler: \nZugang zum Servicefenster verweigert!", meldung);
                    Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is ServiceWindowForm);
                }

                // Mono leaves that start window disabled (the login disposes itself after its message box),
                // so the valid code is given in a new one
                using (var start = new frmStart())
                {
                    start.Show();
                    Button oeffnen = FormDriver.Find<Button>(start, "btnServiceWindow");
                    string info = null, ergebnis = null;
                    List<string> zeilen = null;
                    for (int versuch = 0; versuch < 10 && zeilen == null; versuch++)
                    {
                        FormDriver.Run(() => oeffnen.PerformClick(), form =>
                        {
                            if (form is ServiceWindowLogin) return Anmelden(form, (int)ServiceSecurityLevels.All, "DorteDorService");
                            if (!(form is ServiceWindowForm)) return false;
                            FormDriver.Find<TextBox>(form, "MemoSqlCommand").Text =
                                "UPDATE [Contacts] SET [Phone] = '0000' WHERE [LastName] = 'Huber'\r\nGo\r\nSELECT [FirstName], [LastName], [Phone] FROM [Contacts] ORDER BY [LastName]";
                            FormDriver.Find<Button>(form, "ButtonRunSqlCommand").PerformClick();
                            info = FormDriver.Find<Label>(form, "LabelInfo").Text;
                            ergebnis = form.Controls.OfType<TextBox>().Single(t => t.ReadOnly).Text;
                            zeilen = form.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>()
                                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList();
                            form.Close();
                            return true;
                        });
                    }

                    Assert.Equal("Fertig: Gesamt 3 Zeilen betroffen", info);
                    Assert.Contains("1 Zeile betroffen", ergebnis);
                    Assert.Equal(new[] { "Anna|Berger|0664 1234567", "Max|Huber|0000" }, zeilen);
                }
            });
        }
    }
}
