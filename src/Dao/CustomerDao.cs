/*
 * Reads and writes customer, supplier and salesman records through the PgConn connection held in
 * db, which the caller sets before any method runs. A new customer or supplier is marked by an id
 * of 0. It first gets a code from a CounterDao that is handed the same connection, and then its
 * fields go to a stored procedure in a fixed positional order. List and detail queries return
 * DataTables straight from execSQL. Deletes go to a stored procedure, except for salesmen, where
 * an UPDATE stamps cancel_date. Each method rethrows any exception it catches, so failures reach
 * the caller.
 */
using System;
using System.Data;
using ControlLibs.Utils;
using ERPService.Entity;

namespace ERPService.Dao
{
    public class CustomerDao
    {
        /// <summary>
        /// Holds the SQL text of the current query. Each query method overwrites it just before
        /// calling execSQL, so its value only matters within one call.
        /// </summary>
        private string SQL;
        /// <summary>
        /// Set by the owning service. All queries, procedures and the CounterDao created below go
        /// through this connection, so they share any transaction the service opened on it.
        /// </summary>
        public PgConn.ClsPgConn db { get; set; }
        private CounterDao ctrDao;

        //customer ADD/UPD
        public string CustomerAddOrUpdate(Customer cust)
        {
            string ret;

            try
            {
                // CustomerId 0 marks a new customer. Only then is a code generated and written
                // back into cust, so an update keeps its existing code and the caller can read the
                // new code from the object afterwards.
                if (cust.CustomerId == 0)
                {
                    ctrDao = new CounterDao();
                    ctrDao.db = db;
                    cust.CustomerCode = ctrDao.GenCustomerNo();
                }

                // The procedure receives id, code, Name, PersonName, Address, Telp and Email in
                // this positional order, which must match its parameter list. Its scalar result is
                // returned as a string.
                ret = db.execScalar("sp_customer_add", 
                                cust.CustomerId,
                                cust.CustomerCode, 
                                cust.Name, 
                                cust.PersonName, 
                                cust.Address, 
                                cust.Telp,
                                cust.Email

                        ).ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Counts rows in customer whose customer_code equals CustCode and returns true for any
        /// count above zero: one or more matches gives true, zero gives false.
        /// </summary>
        private bool IsExistCustCode(string CustCode)
        {
            SQL = @"SELECT COUNT(customer_code) AS jml FROM customer
                         WHERE customer_code = @1
                        ";
            int intChk;
            bool boolChk;

            try
            {
                // @1 takes the first value passed after the SQL text. The count comes back in one
                // row under the alias jml, and GetFieldForInt converts it to int.
                intChk = ModUtils.GetFieldForInt(db.execSQL(SQL, CustCode).Rows[0]["jml"]);

                if (intChk > 0)
                    boolChk = true;
                else
                    boolChk = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return boolChk;
        }

        public DataTable CustomerList()
        {
            // Only rows whose cancel_date is null are listed, so cancelled customers drop out.
            // Rows are sorted by customer_name.
            SQL = @"
                    SELECT 
                       customer_id
                      ,customer_code
                      ,customer_name
                      ,customer_person_name
                      ,address
                      ,kecamatan
                      ,kota
                      ,no_telp
                      ,email
                      ,create_date
                    FROM ms_customer a
                    WHERE a.cancel_date IS NULL
                    ORDER BY a.customer_name
                        ";
            try
            {
                return db.execSQL(SQL);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable CustomerDetailById(int custId)
        {
            // Unlike CustomerList this query has no cancel_date filter, so a cancelled customer is
            // still returned. An unknown id gives an empty table rather than an exception.
            SQL = @"
                    SELECT 
                       customer_id
                      ,customer_code
                      ,customer_name
                      ,address
                      ,kecamatan
                      ,kota
                      ,no_telp
                      ,email
                      ,saldo_balance  
                      ,create_date
                    FROM ms_customer a
                    WHERE a.customer_id = @1
                        ";
            DataTable DT;

            try
            {
                DT = db.execSQL(SQL, custId);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return DT;
        }

        public Customer GetCustomerByCustCode(string code)
        {
            // LIMIT 1 keeps at most one row when several share the code. The fields are read from
            // the nama and alamat columns of table customer.
            SQL = @"
                            SELECT 
	                             cs.customer_id
	                            ,cs.customer_code
	                            ,cs.nama
	                            ,cs.alamat
	                            ,cs.email
                            FROM customer cs
                            WHERE customer_code = @1 LIMIT 1
                        ";

            // Created before the query, so when no row matches the caller gets an unfilled
            // Customer instead of null.
            Customer cust = new Customer();
            DataTable DT;

            try
            {
                DT = db.execSQL(SQL, code);

                if (DT.Rows.Count > 0)
                {
                    cust.CustomerId = ModUtils.GetFieldForInt(DT.Rows[0]["customer_id"]);
                    cust.CustomerCode = DT.Rows[0]["customer_code"].ToString();
                    cust.Name = DT.Rows[0]["nama"].ToString();
                    cust.Address = DT.Rows[0]["alamat"].ToString();
                    cust.Email = DT.Rows[0]["email"].ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return cust;
        }

        public string CustomerDelete(int custId)
        {
            string ret = string.Empty;

            try
            {
                ret = db.execScalar("sp_customer_delete", custId).ToString().Trim();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }
        //End customer ADD/UPD

        //Supplier ADD/UPD
        public DataTable SupplierList()
        {
            SQL = @"
                            SELECT 
	                             supplier_id
	                            ,supplier_code
	                            ,supplier_name
	                            ,supplier_address
	                            ,supplier_email
	                            ,supplier_phone	
                            FROM supplier 
                            ORDER BY supplier_name 
                        ";

            try
            {
                return db.execSQL(SQL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string SupplierAddUpdate(Supplier spp)
        {
            string ret;

            try
            {
                // Same rule as for customers: SupplierId 0 means a new supplier, whose code is
                // generated on the shared connection and stored into spp before the procedure
                // runs.
                if (spp.SupplierId == 0)
                {
                    ctrDao = new CounterDao();
                    ctrDao.db = db;
                    spp.SupplierCode = ctrDao.GenSupplierNo();
                }

                // The procedure's scalar result is ignored. The method returns an empty string
                // whenever this call does not throw.
                db.execScalar("proc_supplier_addupdate",
                                spp.SupplierId,
                                spp.SupplierCode,
                                spp.Name,
                                spp.Address,
                                spp.Email,
                                spp.Telp
                        );
                ret = string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        public string SupplierDelete(int Id)
        {
            string ret = string.Empty;

            try
            {
                ret = db.execScalar("proc_supplier_del", Id).ToString().Trim();

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        #region SALESMAN


        public DataTable SalesmanList()
        {
            try
            {
                // salesman_code is the numeric id cast to text, and both dates become text through
                // the 'DD-Mon-YYYY' pattern, so callers get strings rather than dates. Only
                // salesmen with a null cancel_date are listed.
                SQL = @"
                    SELECT 
                       a.salesman_id
                      ,a.salesman_id::text AS salesman_code
                      ,a.salesman_name
                      ,a.no_hp
                      ,a.email
                      ,a.address    
                      ,to_char(a.create_at, 'DD-Mon-YYYY') AS create_at
                      ,to_char(a.cancel_date, 'DD-Mon-YYYY') AS cancel_date
                    FROM ms_salesman a
                    WHERE a.cancel_date IS NULL 
                    ORDER BY a.salesman_name
                ";

                return db.execSQL(SQL);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string SalesmanAddUpdate(Salesman sman)
        {
            string ret;

            try
            {

                // No code is generated for salesmen. The scalar result is converted and then
                // dropped, and the method returns an empty string on success.
                db.execScalar("sp_salesman_add", 
                            sman.SalesmanId,
                            sman.Name,
                            sman.NoHp,
                            sman.Address,
                            sman.Email
                        ).ToString();

                ret = string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        public void SalesmanDelete(int Id)
        {
            string ret = string.Empty;

            try
            {
                // Deletion is soft: cancel_date is set to the database's NOW(). That hides the
                // salesman from SalesmanList while the row stays in ms_salesman.
                SQL = @"
                    UPDATE ms_salesman SET
                        cancel_date  = NOW()
                    WHERE salesman_id = @1
                ";

                db.execUpdateSQL(SQL, Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
