/*
 * Produces the next customer or supplier number by delegating to a CounterDao. The DAO shares the
 * connection that the constructor creates from AppFactory's connection string. Exceptions pass
 * through unchanged.
 */
using System;
using PgConn;
using ERPService.Dao;
using ERPService.Utils;

namespace ERPService.Service
{
    public class CounterService
    {
        ClsPgConn db;
        CounterDao ctrDao;
        public CounterService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            ctrDao = new CounterDao();
            ctrDao.db = db;
        }

        public string GenCustomerNo()
        {
            try
            {
                return ctrDao.GenCustomerNo();
            }
            catch (Exception) { throw; }
        }

        public string GenSupplierNo()
        {
            try
            {
                return ctrDao.GenSupplierNo();
            }
            catch (Exception) { throw; }
        }
    }
}
