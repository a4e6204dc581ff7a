/*
 * Fronts EmpSetupDataDao for LPK, company, employee, pretest and company-order data over one
 * ClsPgConn built per instance and handed to the DAO. List and single-record reads pass straight
 * through. Every save or delete begins a ReadCommitted transaction and commits when the DAO
 * returns blank text; otherwise it rolls back and returns that text as the error. On an exception,
 * the company, employee-save, pretest and order writes first log the method name and message
 * through AppFactory.Logger; all writes then roll back and rethrow.
 */
using System;
using System.Web;
using ERPService.Dao;
using ERPService.Entity;
using System.Data;
using ERPService.Utils;
using PgConn;


namespace ERPService.Service
{
    public class EmpSetupDataService
    {
        /// <summary>
        /// Created in the constructor and shared with setupDao, so transactions begun and ended
        /// here are on the same connection the DAO uses.
        /// </summary>
        ClsPgConn db;
        EmpSetupDataDao setupDao;
        public EmpSetupDataService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            setupDao = new EmpSetupDataDao();
            setupDao.db = db;
        }

        /// <summary>
        /// Reads like this one run without any transaction.
        /// </summary>
        public DataTable LKPDataList()
        {
            try
            {
                return setupDao.LKPDataList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string LPKDataAddOrUpdate(MsLPK lpk)
        {
            // Begun outside the try: if this call throws, the catch below does not run and no
            // rollback is attempted.
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.LPKDataAddOrUpdate(lpk);

                // Success is signalled by empty text. A result of " " trims to empty and commits,
                // while any message rolls back and is returned. A null result throws in Trim and
                // ends in the catch.
                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                // The LPK writes log nothing here; they only roll back, so the transaction is not
                // left open, and rethrow.
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// Deletes an LPK record by id in its own transaction, using the same commit-on-blank rule
        /// as the save above.
        /// </summary>
        public string LPKDataDelete(int lpkId)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.LPKDataDelete(lpkId);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable CompanyDataList()
        {
            try
            {
                return setupDao.CompanyDataList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string CompanyDataAddOrUpdate(MsCompany comp)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.CompanyDataAddOrUpdate(comp);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                // Logged before the rollback, so the message is recorded even if rolling back
                // throws as well.
                AppFactory.Logger("CompanyDataAddOrUpdate:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public string CompanyDataDelete(int compId)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.CompanyDataDelete(compId);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("CompanyDataDelete:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable BiodataSiswaList()
        {
            try
            {
                return setupDao.BiodataSiswaList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves the whole EmpPerson in one transaction, so any writes the DAO made on db before
        /// returning an error message are undone together.
        /// </summary>
        public string EmployeeDataDasarSaveUpdate(EmpPerson emp)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.EmployeeDataDasarSaveUpdate(emp);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("EmployeeDataDasarSaveUpdate:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public string EmployeeDataDelete(long empId)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.EmployeeDataDelete(empId);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                // Unlike the employee save, this delete calls no AppFactory.Logger; the exception
                // is only rolled back and rethrown.
                db.rollBackTrans();
                throw ex;
            }
        }

        public EmpPerson GetEmployeeDataById(long empId)
        {
            try
            {
                // Read without a transaction, like the other list and lookup methods.
                return setupDao.GetEmployeeDataById(empId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string PretestNilaiSaveUpdate(NilaiSiswa dataNilai)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.PretestNilaiSaveUpdate(dataNilai);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("PretestNilaiSaveUpdate:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }


        /// <summary>
        /// filter is passed unchanged to the DAO; this layer adds no checks on it.
        /// </summary>
        public DataTable OrderCompanyList(string filter)
        {
            try
            {
                return setupDao.OrderCompanyList(filter);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string OrderCompanyAddUpdate(OrderCompany omComp)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                // Saves the order header alone. Items are added by OrderCompanyItemAdd, each call
                // in its own transaction, so this class does not commit a header and its items
                // together.
                strResult = setupDao.OrderCompanyAddUpdate(omComp);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("OrderCompanyAddUpdate:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public string OrderCompanyDelete(long orderId)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                strResult = setupDao.OrderCompanyDelete(orderId);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("OrderCompanyDelete:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public string OrderCompanyItemAdd(OrderCompanyItem itm)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                // One item per call and per transaction. Adding several items means several
                // commits, and a failure on one leaves the earlier ones in place.
                strResult = setupDao.OrderCompanyItemAdd(itm);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("OrderCompanyItemAdd:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable OrderCompanyDetailById(long orderId)
        {
            try
            {
                // Returns the item rows for one order id, read outside any transaction.
                return setupDao.OrderCompanyDetailById(orderId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string OrderCompanyDetailDelete(OrderCompanyItem itm)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string strResult = string.Empty;

            try
            {
                // Takes the whole OrderCompanyItem rather than an id, so the DAO chooses which of
                // its fields identify the row.
                strResult = setupDao.OrderCompanyDetailDelete(itm);

                if (strResult.Trim() == string.Empty)
                    db.commitTrans();
                else db.rollBackTrans();

                return strResult;
            }
            catch (Exception ex)
            {
                AppFactory.Logger("OrderCompanyDetailDelete:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }




    }
}
