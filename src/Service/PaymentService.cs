/*
 * Wraps PaymentDao so that most writes run inside a transaction on one connection owned by the
 * service. The constructor builds that connection from AppFactory's connection string and hands it
 * to the DAO, so DAO statements run on the connection whose transaction the service controls. The
 * transactional writes follow one pattern: begin at ReadCommitted, call the DAO, commit when the
 * returned message is blank after trimming, and roll back otherwise. On an exception they roll
 * back and rethrow. Reads and the cash-out add and cancel calls begin no transaction.
 */
using System;
using System.Data;
using ERPService.Entity;
using ERPService.Dao;
using ERPService.Utils;

namespace ERPService.Service
{
    public class PaymentService
    {
        /// <summary>
        /// One connection per service instance, shared with payDao. Every begin, commit and
        /// rollback below acts on it.
        /// </summary>
        private PgConn.ClsPgConn db;
        private PaymentDao payDao;

        public PaymentService()
        {
            db = new PgConn.ClsPgConn(AppFactory.GetDbCnnString());
            payDao = new PaymentDao();
            // The DAO's queries use this connection, so they take part in the transactions this
            // service begins.
            payDao.db = db;
        }

        public DataTable GetPaymentMethodList()
        {
            try
            {
                return payDao.GetPaymentMethodList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //payment
        public DataTable PaymentListByInvoiceId(long invoiceId)
        {
            try
            {
                return payDao.PaymentListByInvoiceId(invoiceId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ResultValue PaymentAdd(Payment pay)
        {
            ResultValue res = new ResultValue();

            // The transaction is begun before the try, so a failure to begin is not followed by a
            // rollback call.
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                res = payDao.PaymentAdd(pay);

                // A blank RetMsg means success: a message of only spaces trims to empty and
                // commits. Any other text rolls back everything the DAO did in this transaction,
                // and the result is still returned so the caller can show it.
                if (res.RetMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }
                return res;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public ResultValue PaymentAdd4Purchase(Payment pay)
        {
            ResultValue res = new ResultValue();

            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // Same commit-or-rollback handling as PaymentAdd, applied to the purchase-side
                // payment. The DAO result is returned either way.
                res = payDao.PaymentAdd4Purchase(pay);

                if (res.RetMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }
                return res;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string PaymentDelete(Payment pay)
        {
            string ret = string.Empty;

            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // Here the DAO returns a plain string rather than a ResultValue, and that string
                // alone decides commit or rollback.
                ret = payDao.PaymentDelete(pay);

                if (ret.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }
                return ret;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public ResultValue PaymentRefund(Payment pay)
        {
            ResultValue res = new ResultValue();

            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                res = payDao.PaymentRefund(pay);

                if (res.RetMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }
                return res;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable FinTransList(string fromDate, string toDate)
        {
            try
            {
                // Passes both date strings through unchanged, without a transaction.
                return payDao.FinTransList(fromDate, toDate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string FinTransSave(FinTrans fin)
        {
            string ret = string.Empty;
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // Same blank-means-success rule: the trimmed string decides commit or rollback and
                // is then returned.
                ret = payDao.FinTransSave(fin);

                if (ret.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }
                return ret;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string FinTransDelete(FinTrans fin)
        {
            string ret = string.Empty;

            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                ret = payDao.FinTransDelete(fin);

                if (ret.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }
                return ret;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }


        //Transaction Kas Keluar
        public DataTable TransKasKeluarList(string awal, string akhir)
        {
            try
            {
                return payDao.TransKasKeluarList(awal, akhir);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetKasKeluarTypeList()
        {
            try
            {
                return payDao.GetKasKeluarTypeList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void KasKeluarAdd(CashOut co)
        {
            try
            {
                // Unlike the payment writes, nothing here begins, commits or rolls back a
                // transaction. KasKeluarCancel below works the same way.
                payDao.KasKeluarAdd(co);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void KasKeluarCancel(long Id)
        {
            try
            {
                payDao.KasKeluarCancel(Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
