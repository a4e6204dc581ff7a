/*
 * Wraps a customer data-access object with transaction handling for customers, salesmen and
 * suppliers. The constructor opens one connection and hands it to the DAO, so the DAO works on the
 * connection whose transactions are begun here. Add, update and salesman-delete methods begin a
 * ReadCommitted transaction, call the DAO, then commit or roll back. Reads, CustomerDelete and
 * SupplierDelete call the DAO directly with no transaction.
 */
using System;
using System.Data;
using ERPService.Entity;
using ERPService.Utils;
using PgConn;
using ERPService.Dao;

namespace ERPService.Service   
{
    public class CustomerService
    {
        private ClsPgConn db;
        private CustomerDao custDao;

        public CustomerService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            custDao = new CustomerDao();
            // Sharing this instance ties the DAO's statements to the transactions begun, committed
            // and rolled back on db below.
            custDao.db = this.db;
        }

        /// <summary>
        /// A blank or whitespace-only DAO result means success and commits. Any other text is
        /// treated as a message: the work is rolled back and that text is returned to the caller.
        /// Exceptions roll back and are rethrown unchanged.
        /// </summary>
        public string CustomerAddOrUpdate(Customer cust)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = custDao.CustomerAddOrUpdate(cust);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch
            {
                db.rollBackTrans();
                throw;
            }
        }

        /// <summary>
        /// The DAO's result is not inspected here. The method commits whenever no exception occurs
        /// and then always returns an empty string.
        /// </summary>
        public string SupplierAddUpdate(Supplier spp)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                custDao.SupplierAddUpdate(spp);
                db.commitTrans();
                return string.Empty;
            }
            catch (System.Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// Reads pass straight to the DAO with no transaction, and the catch only rethrows, so
        /// callers see the original exception.
        /// </summary>
        public System.Data.DataTable CustomerDetailById(int custId)
        {
            try
            {
                return custDao.CustomerDetailById(custId);
            }
            catch
            {
                throw;
            }
        }

        public Customer GetCustomerByCustCode(string code)
        {
            try
            {
                return custDao.GetCustomerByCustCode(code);
            }
            catch
            {
                throw;
            }
        }

        public System.Data.DataTable CustomerList()
        {
            try
            {
                return custDao.CustomerList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs without a transaction from this class, unlike SalesmanDelete. The DAO's string goes
        /// straight back to the caller.
        /// </summary>
        public string CustomerDelete(int custId)
        {
            try
            {
                return custDao.CustomerDelete(custId);
            }
            catch
            {
                throw;
            }
        }
        public System.Data.DataTable SalesmanList()
        {
            try
            {
                return custDao.SalesmanList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same commit rule as CustomerAddOrUpdate: a blank result commits, and a
        /// non-blank message rolls back and is returned.
        /// </summary>
        public string SalesmanAddUpdate(Salesman sman)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = custDao.SalesmanAddUpdate(sman);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch
            {
                db.rollBackTrans();
                throw;
            }
        }

        /// <summary>
        /// Returns nothing, so success is signalled only by the absence of an exception. An
        /// exception triggers a rollback before it is rethrown.
        /// </summary>
        public void SalesmanDelete(int Id)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            try
            {
                custDao.SalesmanDelete(Id);
                db.commitTrans();
            }
            catch 
            {
                db.rollBackTrans();
                throw;
            }
        }

        public System.Data.DataTable SupplierList()
        {
            try
            {
                return custDao.SupplierList();
            }
            catch
            {
                throw;
            }
        }


        public string SupplierDelete(int Id)
        {
            try
            {
                return custDao.SupplierDelete(Id);
            }
            catch
            {
                throw;
            }
        }




    }
}
