/*
 * Records payments against invoices and purchases, lists them, and keeps two ledgers, in
 * financial_transaction and transaction_kas_keluar. PaymentAdd and PaymentRefund first ask
 * IsInvoiceLunas, then take a number from CounterDao, write the payment with sp_payment_add, link
 * it to the invoice, and may post a customer saldo movement. The text results of the link and
 * saldo procedures come back in ResultValue.RetMsg. PaymentAdd4Purchase shares the numbering and
 * payment write but then adds a detail row and an apply row. FinTransDelete and KasKeluarCancel
 * only stamp cancel_date, which their lists filter on. The caller must set db before any call.
 */
using ControlLibs.Utils;
using ERPService.Entity;
using PgConn;
using System;
using System.Data;

namespace ERPService.Dao {
    public class PaymentDao {
        public ClsPgConn db { get; set; }
        /// <summary>
        /// A new CounterDao is created on each numbering call and given this DAO's connection, so
        /// numbers are generated on the same db.
        /// </summary>
        CounterDao ctrDao;
        string SQL;

        public DataTable GetPaymentMethodList() {
            // The first SELECT adds a row with an empty code and a prompt label, so the result has
            // one row more than payment_method_type.
            SQL = @"
                        SELECT '' AS pay_method_code, '--Pilih Cara Bayar--' AS pay_method_desc

                        UNION ALL

                        SELECT 
                             pay_method_code
                            ,pay_method_desc
                        FROM payment_method_type
                        ";

            try {
                return this.db.execSQL(SQL);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Payments are found through payment_invoice. A payment drops out if its method code has
        /// no payment_method_type row, and only the payment's own cancel_date is checked. ORDER BY
        /// names py.payment_date, the table column, so rows sort by the real date and not by the
        /// DD-Mon-YYYY text that shares its name.
        /// </summary>
        public DataTable PaymentListByInvoiceId(Int64 invoiceId) {
            try {
                SQL = @"
                    SELECT 
	                     py.payment_id
                        ,py.payment_no 
                        ,inv.invoice_id
                        ,to_char(py.payment_date, 'DD-Mon-YYYY') AS payment_date
                        ,to_char(py.create_at, 'DD-Mon-YYYY') AS create_at
                        ,py.payment_type_code
                        ,py.payment_method_code
                        ,tp.pay_method_desc
                        ,py.payment_date
                        ,py.pay_amount
                    FROM payment py
                    INNER JOIN payment_invoice pi ON py.payment_id = pi.payment_id
                    INNER JOIN invoice inv ON pi.invoice_id = inv.invoice_id
                    INNER JOIN payment_method_type tp ON py.payment_method_code = tp.pay_method_code
                    WHERE
	                    inv.invoice_id = @1
                    AND py.cancel_date IS NULL
                    ORDER BY py.payment_date
                ";

                return this.db.execSQL(SQL, invoiceId);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// COUNT(*) always yields one row, so Rows[0][0] exists. COALESCE turns a NULL balance into
        /// 0, so both 0 and NULL count as settled. A balance of 250000 gives a count of 0 and
        /// false, and so does an unknown invoice_id.
        /// </summary>
        public Boolean IsInvoiceLunas(Int64 invoiceId) {
            try {
                SQL = @"
                            SELECT COUNT(*) AS jml FROM invoice a
                            WHERE 
                                a.invoice_id = @1 
                            AND COALESCE(a.invoice_balance, 0) = 0;
                ";

                DataTable dt = this.db.execSQL(SQL, invoiceId);
                return ModUtils.GetFieldForInt(dt.Rows[0][0]) > 0;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Returns with only RetMsg set, and no RetVal, when the invoice is settled or when
        /// sp_payment_invoice_add reports text. Otherwise RetVal is the same Payment, now carrying
        /// its PayRefNo and PaymentId.
        /// </summary>
        public ResultValue PaymentAdd(Payment pay) {
            ResultValue ret = new ResultValue();
            ret.RetMsg = string.Empty;

            try {
                //check dl sdh lunas blm
                if (IsInvoiceLunas(pay.InvoiceId)) {
                    ret.RetMsg = "Invoice sudah lunas !";
                    return ret;
                }

                //generate payment no
                ctrDao = new CounterDao();
                ctrDao.db = db;
                // The number must exist before sp_payment_add runs, because that procedure
                // receives it as its first argument.
                pay.PayRefNo = ctrDao.GenPaymentNo();

                // The scalar from sp_payment_add becomes PaymentId. Both the invoice link and the
                // saldo movement below pass it on.
                pay.PaymentId = ModUtils.GetFieldForLong(this.db.execScalar("sp_payment_add",
                    pay.PayRefNo, pay.PayDate, pay.PayGroup, pay.PayMethodTypeCode,
                    pay.Amount, pay.CreateBy, pay.Remarks, pay.NamaPembayar));

                // Any non-blank text from the procedure stops before the deposit movement, as on
                // the refund path.
                ret.RetMsg = this.db.execScalar("sp_payment_invoice_add",
                    pay.PaymentId, pay.InvoiceId, pay.PayDate, pay.PayGroup, pay.Amount).ToString();
                if (ret.RetMsg.Trim() != string.Empty)
                    return ret;

                //payment pakai deposit ?
                if (pay.PayMethodTypeCode == "DPST") {
                    // Deposit use is chosen by method code "DPST" and posted with "O", while the
                    // refund path keys on PayGroup and posts "I". This procedure's text is not
                    // tested: RetVal is set whatever it returns, so a caller can get both RetVal
                    // and a message.
                    ret.RetMsg = this.db.execScalar("sp_customer_saldo_mutasi_add",
                                pay.CustomerId, pay.PayDate, "O",
                                pay.PaymentId, pay.PayGroup, pay.Amount).ToString();
                }

                ret.RetVal = pay;
                return ret;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the procedure's text unchanged, so an empty string or a message is the caller's
        /// only signal from the database.
        /// </summary>
        public string PaymentDelete(Payment pay) {
            try {
                return this.db.execScalar("sp_payment_invoice_delete",
                    pay.PaymentId, pay.InvoiceId, pay.Remarks, pay.CreateBy).ToString();
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same steps as PaymentAdd, but takes its number from
        /// GenPaymentRefundDepositNo and links through sp_payment_refund_invoice_add. Unlike
        /// sp_payment_invoice_add, that procedure is not given PayDate.
        /// </summary>
        public ResultValue PaymentRefund(Payment pay) {
            ResultValue ret = new ResultValue();
            ret.RetMsg = string.Empty;

            try {
                //check dl sdh lunas blm
                if (IsInvoiceLunas(pay.InvoiceId)) {
                    ret.RetMsg = "Invoice sudah lunas !";
                    return ret;
                }

                //generate payment no
                ctrDao = new CounterDao();
                ctrDao.db = db;
                pay.PayRefNo = ctrDao.GenPaymentRefundDepositNo();

                pay.PaymentId = ModUtils.GetFieldForLong(this.db.execScalar("sp_payment_add",
                    pay.PayRefNo, pay.PayDate, pay.PayGroup, pay.PayMethodTypeCode,
                    pay.Amount, pay.CreateBy, pay.Remarks, pay.NamaPembayar));

                ret.RetMsg = this.db.execScalar("sp_payment_refund_invoice_add",
                    pay.PaymentId, pay.InvoiceId, pay.PayGroup, pay.Amount).ToString();

                if (ret.RetMsg.Trim() != string.Empty)
                    return ret;

                //payment refund SECARA DEPOSIT ?
                if (pay.PayGroup == PaymentGroupType.PAY_REFUND_TO_DEPOSIT) {
                    // The movement here depends on PayGroup, not on the method code, so a refund
                    // in any other group posts no saldo movement.
                    ret.RetMsg = this.db.execScalar("sp_customer_saldo_mutasi_add",
                                pay.CustomerId, pay.PayDate, "I",
                                pay.PaymentId, pay.PayGroup, pay.Amount).ToString();
                }

                ret.RetVal = pay;
                return ret;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Skips the settled check and calls proc_payment_add, which takes its arguments in a
        /// different order from sp_payment_add. PaymentDetailsAdd and proc_payment_apply_add must
        /// come after it, because both use the PaymentId it sets. On success RetMsg stays empty.
        /// </summary>
        public ResultValue PaymentAdd4Purchase(Payment pay) {
            ResultValue ret = new ResultValue();
            ret.RetMsg = string.Empty;

            try {
                ctrDao = new CounterDao();
                ctrDao.db = db;
                pay.PayRefNo = ctrDao.GenPaymentNo();

                pay.PaymentId = ModUtils.GetFieldForLong(this.db.execScalar("proc_payment_add",
                    pay.PayRefNo, pay.PayDate, pay.Amount,
                    pay.PayGroup,  pay.NamaPembayar, pay.Remarks));

                PaymentDetailsAdd(pay);

                //apply payment to invoice/purchase
                this.db.execUpdate("proc_payment_apply_add",
                    pay.InvoiceId, 
                    pay.PaymentId, pay.Amount);

                ret.RetVal = pay;
                return ret;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Writes one detail row holding the payment's method code and its whole amount. PaymentId
        /// must already be set.
        /// </summary>
        private void PaymentDetailsAdd(Payment pay) {
            SQL = @"
                            INSERT INTO payment_details
                                (payment_id
                                ,payment_method_type_code
                                ,amount)
                            VALUES(@1
                                  ,@2
                                  ,@3);
                        ";
            try {
                this.db.execUpdateSQL(SQL, pay.PaymentId, pay.PayMethodTypeCode, pay.Amount);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Both bounds are 'YYYY-MM-DD' text turned into dates by to_timestamp, and BETWEEN
        /// includes both ends. A fromDate later than toDate matches nothing.
        /// </summary>
        public DataTable FinTransList(String fromDate, String toDate) {
            try {
                SQL = @"
                    SELECT 
	                     a.trans_id
                        ,a.trans_date
                        ,a.amount
                        ,a.io_flag
                        ,a.trans_type_code 
                        ,b.trans_type_desc
                        ,a.remarks
                    FROM financial_transaction a
                    INNER JOIN transaction_types b ON a.trans_type_code = b.trans_type_code
                    WHERE
	                    a.trans_date BETWEEN to_timestamp(@1, 'YYYY-MM-DD')::date  
                    AND to_timestamp(@2, 'YYYY-MM-DD')::date 
                    AND a.cancel_date IS NULL 
                    ORDER BY a.trans_date, a.trans_id    
                ";

                return this.db.execSQL(SQL, fromDate, toDate);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The procedure's result is turned into text and then dropped, so an empty string is
        /// returned whenever no exception occurs.
        /// </summary>
        public String FinTransSave(FinTrans fin) {
            try {
                this.db.execScalar("sp_fin_trans_add",
                    fin.TransDate, fin.TransTypeCode, fin.IOFlag,
                    fin.Amount, fin.Remarks, fin.CreateBy).ToString();

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        public String FinTransDelete(FinTrans fin) {
            try {
                SQL = @"
                    UPDATE financial_transaction SET
                         cancel_date = NOW()
                        ,cancel_by = @1
                    WHERE trans_id = @2
                ";
                this.db.execUpdateSQL(SQL, fin.CreateBy, fin.TransId);

                return string.Empty;
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike FinTransList, awal and akhir reach BETWEEN without to_timestamp. trans_date is
        /// returned as DD/MM/YYYY text, while ORDER BY tk.trans_date sorts on the column itself.
        /// </summary>
        public DataTable TransKasKeluarList(string awal, string akhir) {
            SQL = @"
                            SELECT 
	                             tk.id
	                            ,to_char(tk.trans_date,'DD/MM/YYYY') AS trans_date
	                            ,tk.amount
	                            ,kk.description AS nama_biaya
	                            ,tk.remarks
                            FROM transaction_kas_keluar tk
                            INNER JOIN kas_keluar_type kk ON tk.kas_keluar_type_id = kk.kas_keluar_type_id
                            WHERE
	                            tk.trans_date BETWEEN @1 AND @2
                            AND tk.cancel_date IS NULL
                            ORDER BY tk.trans_date	
                        ";
            try {
                return this.db.execSQL(SQL, awal, akhir);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// kas_keluar_type_id is returned under the alias id, alongside description, ordered by
        /// that id.
        /// </summary>
        public DataTable GetKasKeluarTypeList() {
            SQL = @"
                            SELECT 
	                             kas_keluar_type_id AS id
	                            ,description 
                            FROM kas_keluar_type 
                            ORDER BY kas_keluar_type_id
                        ";
            try {
                return this.db.execSQL(SQL);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// TransDate must be 'YYYY-MM-DD' text so that to_timestamp can read it. entry_date comes
        /// from NOW(), and BiayaId is stored as kas_keluar_type_id. No new id is returned.
        /// </summary>
        public void KasKeluarAdd(CashOut co) {
            SQL = @"
                            INSERT INTO transaction_kas_keluar
                                (trans_date
                                ,entry_date
                                ,amount
                                ,remarks
                                ,kas_keluar_type_id
                                ,no_bukti)
                            VALUES 
                                (to_timestamp(@1,'YYYY-MM-DD')
                                ,NOW()
                                ,@2
                                ,@3
                                ,@4
                                ,@5)
                        ";

            try {
                this.db.execUpdateSQL(SQL, co.TransDate, co.Amount, co.Remarks, co.BiayaId, co.NoBukti);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Sets only cancel_date, which hides the row from TransKasKeluarList.
        /// </summary>
        public void KasKeluarCancel(Int64 Id) {
            SQL = @"
                            UPDATE transaction_kas_keluar SET
                                cancel_date  = NOW()
                            WHERE id = @1
                        ";

            try {
                this.db.execUpdateSQL(SQL, Id);
            } catch (Exception ex) {
                throw ex;
            }
        }
    }
}
