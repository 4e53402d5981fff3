/*
 * Tests the DAO classes reached through DataHelp against the shared SQLite database. They cover
 * the schema and view created at start, configuration lookup, users, samples with their condition
 * filters, item results, and the range, expression and interpretation tables. Each test makes its
 * own keys from new GUIDs or a random day, so rows from other tests or earlier runs do not change
 * its counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using SqlSugar;
using Telrerix.Data;
using Telrerix.Data.compares;
using Telrerix.Data.convertor;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using Xunit;
using static Telrerix.Tests.TestSupport;

namespace Telrerix.Tests
{
    public class DataTests
    {
        private static T Dao<T>() { return DataHelp.getInstance().getDAO<T>(); }

        private static Sample NewSample(string name, DateTime time)
        {
            // A new GUID per sample keeps InfoUUID unique in the shared database. SampleID and
            // Nickname follow the given name, which may be null.
            return new Sample { InfoUUID = Guid.NewGuid().ToString("N"), SampleID = "S-" + name, Nickname = name, Sex = "Male", CreateTime = time, SendTime = time };
        }

        [Fact]
        public void FreshDatabaseHasTheTablesAndTheResultView()
        {
            DataTable names = DataHelp.getInstance().Client.Ado.GetDataTable("select name from sqlite_master");
            var all = names.Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
            // All eight names, the result view among them, must appear in sqlite_master.
            foreach (string t in new[] { "psk_config", "psk_result", "psk_range", "psk_expression", "psk_user", "psk_sample_info", "psk_unscramble", "v_psk_result" })
                Assert.Contains(t, all);
            // The database file sits at access/infos.ngdb under the current directory.
            Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "access", "infos.ngdb")));
        }

        [Fact]
        public void ConfigPrefersTheLanguageKeyAndPicksTheComparer()
        {
            SetConfig("_HospitalName_", "plain");
            // The name is trimmed before the lookup, so padding it with spaces still finds
            // _HospitalName_.
            Assert.Equal("plain", Dao<ConfigDAO>().GetConfigByName(" _HospitalName_ ").Value);
            // With the language en_us set, the key with the _en_us suffix wins over the plain key.
            // SetLanguage(null) in finally returns to the plain lookup for other tests.
            SetConfig("_HospitalName_en_us", "english");
            SetLanguage("en_us");
            try
            {
                Assert.Equal("english", Dao<ConfigDAO>().GetConfigByName("_HospitalName_").Value);
            }
            finally { SetLanguage(null); }
            // An unknown name gives null.
            Assert.Null(Dao<ConfigDAO>().GetConfigByName("_missing_"));

            SetConfig("_SortType_", "1");
            // _SortType_ at 1 selects DescComparable, and the value x falls back to AscComparable.
            Assert.IsType<DescComparable>(Dao<ConfigDAO>().GetIComparer());
            SetConfig("_SortType_", "x");
            Assert.IsType<AscComparable>(Dao<ConfigDAO>().GetIComparer());
        }

        [Fact]
        public void UsersAreAddedLoggedInDisabledAndReset()
        {
            UserDAO users = Dao<UserDAO>();
            string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // addNewUser returns null on success and err_004 when the name exists. The new
            // account's password is 123456, as the successful login below shows.
            Assert.Null(users.addNewUser(name));
            Assert.Equal("err_004", users.addNewUser(name));
            // A wrong password and an unknown name give the same code, err_001.
            Assert.Equal("err_001", users.login(name, "wrong"));
            Assert.Equal("err_001", users.login(name + "x", "123456"));
            Assert.Null(users.login(name, "123456"));
            // A successful login sets CurrentUser on the Api singleton.
            Assert.Equal(name, Telrerix.Api.Api.getInstance().CurrentUser.Name);

            // GetAll filters by part of the name, here every letter but the first.
            User user = users.GetAll(name.Substring(1)).Single();
            // ChangeUserState toggles the account. The first call disables it, so login gives
            // err_002, and the second call enables it again.
            Assert.True(users.ChangeUserState(user.UserId));
            Assert.Equal("err_002", users.login(name, "123456"));
            Assert.True(users.ChangeUserState(user.UserId));
            // InitPasswords trims the new password, so logging in with 654321 works. An unknown
            // user id gives false.
            Assert.True(users.InitPasswords(user.UserId, " 654321 "));
            Assert.Null(users.login(name, "654321"));
            Assert.False(users.InitPasswords("nobody", "1"));
        }

        [Fact]
        public void SamplesAreFoundByDayAndConditionsUpdatedAndDeleted()
        {
            SampleDAO samples = Dao<SampleDAO>();
            // A random day from 1990 up to about 27 years later keeps this day's samples apart
            // from rows left by other runs.
            var day = new DateTime(1990, 1, 1).AddDays(new Random().Next(10000));
            Sample a = NewSample("Bella", day.AddHours(9));
            Sample b = NewSample("Max", day.AddHours(10));
            Sample c = NewSample(null, day.AddHours(11));
            Sample other = NewSample("Bella", day.AddDays(1));
            foreach (Sample s in new[] { a, b, c, other }) Assert.True(samples.SaveOne(s));

            List<Sample> all = samples.GetAll(day, Expressionable.Create<Sample>());
            // GetAll returns only that day's samples, newest first: c at 11:00, b at 10:00, a at
            // 9:00. other, a day later, is left out.
            Assert.Equal(new[] { c.InfoUUID, b.InfoUUID, a.InfoUUID }, all.Select(s => s.InfoUUID));
            // Null strings read back as null, not as empty text.
            Assert.Null(all[0].Nickname);
            Assert.Null(all[0].PetVariety);

            string val = "ell";
            var exp = Expressionable.Create<Sample>();
            // Contains on a captured local and a negated Equals leave only a: Max fails both, and
            // c has no nickname.
            exp.And(it => it.Nickname.Contains(val));
            exp.And(it => !it.SampleID.Equals("S-Max"));
            Assert.Equal(new[] { a.InfoUUID }, samples.GetAll(day, exp).Select(s => s.InfoUUID));
            var or = Expressionable.Create<Sample>();
            // Comparing with null matches the row whose Nickname is null, so Max and c give two
            // rows.
            or.And(it => it.Nickname == "Max" || it.Nickname == null);
            Assert.Equal(2, samples.GetAll(day, or).Count);

            a.PetVariety = "Poodle";
            // Saving a sample with an existing InfoUUID updates that row, and CreateTime reads
            // back equal to the saved value.
            Assert.True(samples.SaveOne(a));
            Sample read = samples.GetOne(a.InfoUUID);
            Assert.Equal("Poodle", read.PetVariety);
            Assert.Equal(a.CreateTime, read.CreateTime);
            Assert.True(samples.DeleteOldData(a.InfoUUID));
            Assert.Null(samples.GetOne(a.InfoUUID));
        }

        [Fact]
        public void ItemResultsAreReadThroughTheViewInSeqOrder()
        {
            ItemResultDAO items = Dao<ItemResultDAO>();
            string sample = Guid.NewGuid().ToString("N");
            var list = new List<ItemResult>
            {
                new ItemResult { ResultUUID = Guid.NewGuid().ToString("N"), SampleID = sample, Seq = 2, Tag = "BUN", Result = "7" },
                new ItemResult { ResultUUID = Guid.NewGuid().ToString("N"), SampleID = sample, Seq = 1, Tag = "GLU", Result = "5" },
            };
            // Seq 2 is saved before Seq 1, yet GLU comes back first, so rows are ordered by Seq.
            // Seq is read back as a long.
            Assert.True(items.SaveOrUpdate(list));
            DataTable table = items.GetListBySample(sample);
            Assert.Equal(new[] { "GLU", "BUN" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Tag"]));
            Assert.Equal(1L, (long)table.Rows[0]["Seq"]);
            Assert.Equal("BUN", items.GetOne(list[0].ResultUUID).Tag);
            // DeleteOldData takes the sample ID and removes all of that sample's items.
            Assert.True(items.DeleteOldData(sample));
            Assert.Equal(0, items.GetListBySample(sample).Rows.Count);
        }

        [Fact]
        public void RangesExpressionsAndInterpretationsAreFilteredSavedAndDeleted()
        {
            string mark = Guid.NewGuid().ToString("N").Substring(0, 6);
            var range = new ItemResultRange { Tag = "T" + mark, Name = "Glucose", Min = 1.5, Max = 3 };
            Assert.True(Dao<RangeDAO>().SaveAll(new List<ItemResultRange> { range }));
            // RangeUUID is never set by the test, yet delete with it succeeds below, so the saved
            // range has an id. GetAll finds the range by mark, which is part of its tag.
            Assert.Equal(3, Dao<RangeDAO>().GetAll(mark).Single().Max);
            // a row added in the grid and never saved has no id: deleting it removes no other row
            Assert.False(Dao<RangeDAO>().delete(null));
            Assert.Single(Dao<RangeDAO>().GetAll(mark));
            Assert.True(Dao<RangeDAO>().delete(range.RangeUUID));
            Assert.Empty(Dao<RangeDAO>().GetAll(mark));

            var expression = new Expression { ExpressionUUID = mark, Key = "K" + mark, Exp = "[GLU]/2", Decimal = 2 };
            Assert.True(Dao<ExpressionDAO>().SaveAll(new List<Expression> { expression }));
            // The expression is found both by GetAll with mark and by GetByName with mark, its
            // UUID. After delete, GetByName gives null.
            Assert.Equal("[GLU]/2", Dao<ExpressionDAO>().GetAll(mark).Single().Exp);
            Assert.Equal(2, Dao<ExpressionDAO>().GetByName(mark).Decimal);
            Assert.True(Dao<ExpressionDAO>().delete(mark));
            Assert.Null(Dao<ExpressionDAO>().GetByName(mark));

            string lang = "l" + mark;
            Assert.True(Dao<UnscrambleDAO>().Save(new Unscramble("GLU", "low", "high", lang)));
            Assert.True(Dao<UnscrambleDAO>().SaveAll(new List<Unscramble> { new Unscramble("ALB", "l2", "h2", lang) }));
            // One language's interpretations come back sorted by key, ALB before GLU, although GLU
            // was saved first. A single one is named by the language and the key joined with an
            // underscore.
            Assert.Equal(new[] { "ALB", "GLU" }, Dao<UnscrambleDAO>().GetAll(lang).Select(u => u.Key));
            Assert.Equal("high", Dao<UnscrambleDAO>().GetByName(lang + "_GLU").High);
            Assert.True(Dao<UnscrambleDAO>().delete(lang + "_GLU"));
            Assert.Single(Dao<UnscrambleDAO>().GetAll(lang));
        }
    }
}
