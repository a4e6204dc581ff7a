/*
 * Exposes trainee CV reads and trainee monitoring updates by delegating to a CV DAO that shares
 * this class's connection. Every method writes any exception message to AppFactory.Logger,
 * prefixed with an operation name, before throwing it again. Reads run without a transaction. Each
 * update begins a ReadCommitted transaction, commits when the DAO returns a blank string and rolls
 * back otherwise. The DAO's text is returned either way, so a non-blank value reaches the caller
 * as a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ERPService.Entity;
using ERPService.Utils;
using PgConn;
using ERPService.Dao;

namespace ERPService.Service
{
    public class EmpCreateCvService
    {
        private ClsPgConn db;
        private EmpCreateCvDao cvDao;

        public EmpCreateCvService()
        {
            db = new ClsPgConn(AppFactory.GetDbCnnString());
            cvDao = new EmpCreateCvDao();
            // Assigning the shared connection places the DAO's statements inside the transactions
            // that the update methods begin on db.
            cvDao.db = this.db;
        }

        /// <summary>
        /// Returns the DAO's table as is. On failure, the log entry is prefixed with the method
        /// name and the same exception object is thrown again.
        /// </summary>
        public System.Data.DataTable GetAllEmpPhotoByOrderId(long orderId)
        {
            try
            {
                return cvDao.GetAllEmpPhotoByOrderId(orderId);
            }
            catch (Exception ex)
            {
                AppFactory.Logger("GetAllEmpPhotoByOrderId:" + ex.Message);
                throw ex;
            }

        }

        public CvPerson GetCvPersonByEmpId(long empId)
        {
            try
            {
                return cvDao.GetCvPersonByEmpId(empId);
            }
            catch (Exception ex)
            {
                AppFactory.Logger("GetCvPersonByEmpId:" + ex.Message);
                throw ex;
            }
        }

        public CvRiwayat GetCvRiwayatByEmpId(long empId)
        {
            try
            {
                return cvDao.GetCvRiwayatByEmpId(empId);
            }
            catch (Exception ex)
            {
                AppFactory.Logger("GetCvRiwayatByEmpId:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// awal, akhir and filter are passed through unchanged, so their format is whatever the DAO
        /// expects. The log prefix here names the DAO call rather than this method.
        /// </summary>
        public System.Data.DataTable DatabaseSiswaList(string awal, string akhir, string filter)
        {
            try
            {
                return cvDao.DatabaseSiswaList(awal, akhir, filter);
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("cvDao.DatabaseSiswaList:" + ex.Message);
                throw ex;
            }
        }

        public System.Data.DataTable DaftarTraineeFilter(string filter)
        {
            try
            {
                return cvDao.DaftarTraineeFilter(filter);
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("cvDao.DaftarTraineeFilter:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// tglSeleksi arrives as a string and is passed on unparsed. If the DAO returns "" or "  ",
        /// Trim yields empty, so the transaction commits and that value is returned. If it returns
        /// error text, the work is rolled back and the text is returned. On an exception, the
        /// message is logged first, then the rollback runs, then the exception is rethrown.
        /// </summary>
        public string TraineeTglSeleksi_Update(long traineeId, string tglSeleksi)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = cvDao.TraineeTglSeleksi_Update(traineeId, tglSeleksi);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("TraineeTglSeleksi_Update:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// The whole list goes to the DAO in one call inside one transaction. A blank result
        /// commits every item together, and a non-blank result or an exception rolls all of them
        /// back. An empty list still opens a transaction and commits it if the DAO returns blank.
        /// </summary>
        public string TraineeBulkUpdate(List<TraineeMonitor> data)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = cvDao.TraineeBulkUpdate(data);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("TraineeBulkUpdate:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same begin, check, and commit-or-rollback sequence as
        /// TraineeTglSeleksi_Update to a single TraineeMonitor item.
        /// </summary>
        public string TraineeUpdateTglBerangkat(TraineeMonitor itm)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = cvDao.TraineeUpdateTglBerangkat(itm);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("TraineeUpdateTglBerangkat:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        public string TraineeUpdateAsalLPK(TraineeMonitor itm)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = cvDao.TraineeUpdateAsalLPK(itm);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("TraineeUpdateAsalLPK:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// Deletion also runs inside the transaction, so a non-blank DAO message undoes whatever
        /// the DAO did before that message is returned.
        /// </summary>
        public string TraineeMonitorDelete(TraineeMonitor itm)
        {
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = cvDao.TraineeMonitorDelete(itm);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("TraineeMonitorDelete:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same transaction pattern. The log prefix matches the method name, which lets
        /// log entries be traced back to this call.
        /// </summary>
        public string TraineeMonitorAddSiswa(TraineeMonitor itm){
            db.beginTransaction(System.Data.IsolationLevel.ReadCommitted);
            string hasil = string.Empty;
            try
            {
                hasil = cvDao.TraineeMonitorAddSiswa(itm);
                if (hasil.Trim() == string.Empty)
                    db.commitTrans();
                else
                    db.rollBackTrans();
                return hasil;
            }
            catch (System.Exception ex)
            {
                AppFactory.Logger("TraineeMonitorAddSiswa:" + ex.Message);
                db.rollBackTrans();
                throw ex;
            }
        }




    }
}
