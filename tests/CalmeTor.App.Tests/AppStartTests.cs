/*
 * Tests of the app start that drive the app through a Phone object, sending text commands such as
 * "type 1 …", "tap 1", "menu" or "sleep 4" and checking the German screen text each command
 * returns. Every test starts from a new data directory. Several tests close one Phone and open
 * another on the same directory to check what survives a restart: the PIN, the database file and
 * the count of failed logins.
 */
using System.IO;
using System.Linq;

namespace CalmeTor.App.Tests
{
    public class AppStartTests
    {
        /// <summary>
        /// The first entry is answered with a request to repeat it, so the same PIN is typed twice
        /// to finish setting it.
        /// </summary>
        private static void SetPin(Phone phone, string pin)
        {
            phone.Do("type 1 " + pin);
            phone.Do("type 1 " + pin);
        }

        [Fact]
        public void StartsThroughTheActivitiesAndShowsTheFirstPage()
        {
            using var phone = new Phone(Phone.NewDataDirectory());

            Assert.Contains("=== PIN festlegen ===", phone.Screen);
            Assert.Contains("Bitte legen Sie eine PIN mit 4 Ziffern fest.", phone.Screen);
            Assert.Contains("[1] Eingabe:", phone.Screen);
        }

        [Fact]
        public void FirstStartSetsThePinThatEncryptsTheDatabase()
        {
            var data = Phone.NewDataDirectory();
            using var phone = new Phone(data);

            Assert.Contains("Bitte wiederholen Sie die PIN.", phone.Do("type 1 2580"));
            // After a mismatch the entry starts over, which is why SetPin can then type both
            // entries again.
            Assert.Contains("Die PINs stimmen nicht überein.", phone.Do("type 1 2581"));
            SetPin(phone, "2580");

            Assert.Contains("Willkommen! Womit möchten Sie beginnen?", phone.Screen);
            var database = File.ReadAllBytes(Path.Combine(data, "app_database", "calmetor.db"));
            // A plain SQLite file begins with the 15 ASCII bytes "SQLite format 3". This file must
            // not begin with them once the PIN is set.
            Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(database, 0, 15));
        }

        [Fact]
        public void RightPinLogsInAndReachesStartSelectionAndMainMenu()
        {
            var data = Phone.NewDataDirectory();
            // The first Phone is disposed before the second opens on the same directory, so the
            // second sees a fresh start with a PIN already set.
            using (var first = new Phone(data))
            {
                SetPin(first, "1357");
            }
            using var phone = new Phone(data);
            Assert.Contains("Bitte geben Sie Ihre PIN ein.", phone.Screen);

            Assert.Contains("[1] (MelveMex App öffnen)", phone.Do("type 1 1357"));
            var menu = phone.Do("tap 1");
            Assert.Contains("=== Hauptmenü ===", menu);
            Assert.Contains("(Kontakte)", menu);
            Assert.Contains("Abmelden", phone.Do("menu"));
        }

        [Fact]
        public void WrongPinIsRefusedAndCounted()
        {
            var data = Phone.NewDataDirectory();
            using (var first = new Phone(data))
            {
                SetPin(first, "1357");
            }
            using (var phone = new Phone(data))
            {
                Assert.Contains("Falsche PIN (1 Fehlversuche)", phone.Do("type 1 0000"));
                Assert.Contains("Falsche PIN (2 Fehlversuche)", phone.Do("type 1 1111"));
            }
            using (var again = new Phone(data))
            {
                // The count of failed attempts is kept across the restart, so the new start still
                // shows 2.
                Assert.Contains("Falsche PIN (2 Fehlversuche)", again.Screen);
                again.Do("type 1 1357");
            }
            // Even after a correct login, the next start asks for the PIN again.
            using var loggedIn = new Phone(data);
            Assert.Contains("Bitte geben Sie Ihre PIN ein.", loggedIn.Screen);
        }

        [Fact]
        public void LogoutAndALongSleepReturnToThePinPage()
        {
            using var phone = new Phone(Phone.NewDataDirectory());
            SetPin(phone, "2468");
            phone.Do("tap 1");
            var menu = phone.Do("menu");
            // The menu line looks like "[n] Abmelden". Taking the text before the first ']' and
            // trimming '[' leaves the number n that "tap" needs.
            var logout = menu.Split('\n').Single(l => l.Contains("Abmelden")).Trim().Split(']')[0].TrimStart('[');

            Assert.Contains("Bitte geben Sie Ihre PIN ein.", phone.Do("tap " + logout));
            phone.Do("type 1 2468");
            phone.Do("tap 1");
            // A sleep of 4 keeps the main menu and a following sleep of 5 ends on the PIN page.
            // The test does not show whether the limit counts from the last command or adds the
            // sleeps together.
            Assert.Contains("=== Hauptmenü ===", phone.Do("sleep 4"));
            Assert.Contains("Bitte geben Sie Ihre PIN ein.", phone.Do("sleep 5"));
        }
    }
}
