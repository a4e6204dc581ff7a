/*
 * Integration tests of logins, role rights and menus, and of settings and the audit log, run
 * against the live database. Each test makes its own roles, menus or users with unique codes from
 * TestData.Code. That lets it find its rows again by exact match without clashing with other runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ERPService.Dao;
using ERPService.Entity;
using ERPService.Service;
using ERPService.Utils;
using PgConn;
using Xunit;

namespace ERPService.Tests
{
    public class AccessTests
    {
        private readonly AccessService acc = new AccessService();
        private readonly MenuService menu = new MenuService();

        private int NewRole()
        {
            // Inserts straight through the report query so RETURNING hands back the new role id.
            DataTable rs = acc.ExecSql4Report("INSERT INTO roles (role_name) VALUES (@1) RETURNING id", new object[] { TestData.Code("R") });
            return (int)rs.Rows[0]["id"];
        }

        private int NewMenu(int parentId)
        {
            string caption = TestData.Code("M");
            menu.MenuAddUpdate(new MenuData { ParentId = parentId, Caption = caption, DllName = "dll", ModuleName = "mod", Icon = "" });
            // The new menu's id is found by its unique caption.
            return menu.GetMenuItemList().AsEnumerable().Single(r => r["caption"].ToString() == caption).Field<int>("id");
        }

        private static RolePermission Right(int roleId, int menuId, bool view)
        {
            // Print is granted in every right built here and only view varies, which lets the
            // tests tell the two flags apart.
            return new RolePermission { RoleId = roleId, MenuId = menuId, Acl = new AccessControl { AllowView = view, AllowPrint = true } };
        }

        [Fact]
        public void LogIn_ManageUsers_AndWrongPassword()
        {
            int roleId = acc.GetRoleList().AsEnumerable().First(r => r.Field<int>("id") > 0).Field<int>("id");
            string login = TestData.Code("U");
            Assert.Equal("", acc.UserAddUpdate(new UserLogin { Login = login, Password = "pw", FullName = "Test", RoleId = roleId, IsActive = "Y" }));
            // A second user with the same login is refused with a message.
            Assert.NotEqual("", acc.UserAddUpdate(new UserLogin { Login = login, Password = "x", FullName = "Twin", RoleId = roleId, IsActive = "Y" }));

            UserLogin user = acc.AuthUser(login, "pw");
            Assert.True(user.Id > 0);
            Assert.Equal(roleId, user.RoleId);
            Assert.Equal("Y", user.IsActive);
            Assert.Equal(0, acc.AuthUser(login, "wrong").Id);

            // Setting IsActive to "False" blocks log-in even with the right password. An Id of 0
            // marks a failed log-in.
            user.IsActive = "False";
            Assert.Equal("", acc.UserAddUpdate(user));
            Assert.Equal(0, acc.AuthUser(login, "pw").Id);
            Assert.Contains(acc.GetRoleList().AsEnumerable(), r => r.Field<int>("id") == roleId);
            // The user list holds the login in lower case.
            Assert.Contains(acc.GetUserLoginList().AsEnumerable(), r => r["login"].ToString() == login.ToLower());

            user.IsActive = "Y";
            Assert.Equal("", acc.UserAddUpdate(user));
            Assert.True(acc.AuthUser(login, "pw").Id > 0);
            acc.RemoveUser(user.Id);
            Assert.DoesNotContain(acc.GetUserLoginList().AsEnumerable(), r => r["login"].ToString() == login.ToLower());
            Assert.Equal(0, acc.AuthUser(login, "pw").Id);
        }

        [Fact]
        public void RoleRights_BuildTheUsersMenu()
        {
            int roleId = NewRole();
            int shown = NewMenu(0), hidden = NewMenu(shown);
            Assert.Equal("", acc.RoleAccessUpdate(new List<RolePermission> { Right(roleId, shown, true), Right(roleId, hidden, false) }));

            // The hidden menu still appears in the role's full rights list, with view off and
            // print on, under its parent.
            DataRow row = acc.GetAccessMenuByRoleId(roleId).AsEnumerable().Single(r => r.Field<int>("id") == hidden);
            Assert.False(row.Field<bool>("allow_view"));
            Assert.True(row.Field<bool>("allow_print"));
            Assert.Equal(shown, row.Field<int>("parent_id"));
            // The role's menu tree holds only menus with view allowed, so the hidden child drops
            // out.
            Assert.Equal(new[] { shown }, acc.GetAccessMenuBaseOnRoleId(roleId).AsEnumerable().Select(r => r.Field<int>("id")).ToArray());

            // The DAO's own menu-by-role list carries this role's rights, and none for a role without any.
            var dao = new MenuDao { db = new ClsPgConn(AppFactory.GetDbCnnString()) };
            row = dao.GetMenuItemByRoleId(roleId).AsEnumerable().Single(r => r.Field<int>("id") == hidden);
            Assert.Equal((false, true), (row.Field<bool>("allow_view"), row.Field<bool>("allow_print")));
            // A role with no saved rights still gets a row for the menu, with print off.
            Assert.False(dao.GetMenuItemByRoleId(NewRole()).AsEnumerable().Single(r => r.Field<int>("id") == hidden).Field<bool>("allow_print"));

            // Menu id -1 makes the whole batch fail in the database. The next line shows that the
            // hidden menu's view right from the same batch was not kept either.
            Assert.Throws<Npgsql.PostgresException>(() => acc.RoleAccessUpdate(new List<RolePermission> { Right(roleId, hidden, true), Right(roleId, -1, true) }));
            Assert.Equal(new[] { shown }, acc.GetAccessMenuBaseOnRoleId(roleId).AsEnumerable().Select(r => r.Field<int>("id")).ToArray());
        }

        [Fact]
        public void MenuItems_AddUpdateDelete_AndRefusedDeleteRollsBack()
        {
            int roleId = NewRole();
            int parent = NewMenu(0), child = NewMenu(parent);
            acc.RoleAccessUpdate(new List<RolePermission> { Right(roleId, parent, true) });

            menu.MenuAddUpdate(new MenuData { Id = child, ParentId = parent, Caption = "Renamed", DllName = "d2", ModuleName = "m2", Icon = "i" });
            Assert.Equal("Renamed", menu.GetMenuItemList().AsEnumerable().Single(r => r.Field<int>("id") == child)["caption"]);

            // Deleting a menu that still has a child is refused, and the role's right to it
            // survives, as the next line checks.
            Assert.NotEqual("", menu.MenuDelete(parent));
            Assert.Single(acc.GetAccessMenuBaseOnRoleId(roleId).AsEnumerable());

            Assert.Equal("", menu.MenuDelete(child));
            // Once its child is gone, the parent can be deleted.
            Assert.Equal("", menu.MenuDelete(parent));
            Assert.DoesNotContain(menu.GetMenuItemList().AsEnumerable(), r => r.Field<int>("id") == parent);
        }

        [Fact]
        public void Settings_Reports_AndAuditLog()
        {
            // Expects the seeded setting INV_CABANG_CODE to be "01". An unknown code gives an
            // empty string rather than null.
            Assert.Equal("01", acc.CstoreValueByParamCode("INV_CABANG_CODE"));
            Assert.Equal("", acc.CstoreValueByParamCode("NO_SUCH_CODE"));
            DataTable header = acc.GetHeaderReport();
            Assert.Single(header.Rows);
            Assert.NotNull(header.Columns["logo"]);

            string text = TestData.Code("LOG");
            acc.AuditLogSave(new AuditLog { LogTypeCode = "TEST", ContentLog = text });
            // Placeholders are numbered by position in the array, not by order in the SQL, so @2
            // binds "TESTED" although it appears first.
            acc.ExecSqlUpdate("UPDATE audit_log SET log_type_code = @2 WHERE content_log = @1", new object[] { text, "TESTED" });
            DataTable rs = acc.ExecSql4Report("SELECT log_type_code FROM audit_log WHERE content_log = @1", new object[] { text });
            Assert.Equal("TESTED", rs.Rows[0][0]);
        }
    }
}
