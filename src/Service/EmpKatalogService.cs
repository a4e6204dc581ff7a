/*
 * Builds its own connection from AppFactory's connection string and hands it to an EmpKatalogDao.
 * Each table or view read is forwarded to that DAO, and on failure the message is logged before
 * the exception is rethrown.
 */
using ERPService.Utils;
using PgConn;
using System;
using System.Data;

namespace ERPService.Service {
    public class EmpKatalogService {
        ClsPgConn db;
        ERPService.Dao.EmpKatalogDao ktgDao;

        public EmpKatalogService() {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            ktgDao = new ERPService.Dao.EmpKatalogDao();
            ktgDao.db = db;
        }

        public DataTable execSqlTableOrView(string viewName) {
            try {
                return ktgDao.execSqlTableOrView(viewName);
            } catch (Exception ex) {
                AppFactory.Logger("execSqlTableOrView:" + ex.Message);
                throw ex;
            }
        }
    }
}
