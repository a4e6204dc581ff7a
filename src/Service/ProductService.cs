/*
 * Exposes product-type, product master, stock, pricing, unit and conversion operations by
 * delegating to ProductDao over one connection created in the constructor. Writes that get an
 * error string back open a ReadCommitted transaction, commit when the string is blank after
 * trimming, and roll back when it carries text. In those methods an exception rolls back before it
 * is rethrown. ProductTypeAddUpdate gets no message, so it commits whenever the DAO returns. The
 * price-level, unit, conversion and barcode writes open no transaction, and read methods pass DAO
 * results through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;

using ERPService.Dao;
using ERPService.Entity;
using ERPService.Utils;

namespace ERPService.Service
{
    public class ProductService
    {
        /// <summary>
        /// One connection per service instance, shared with pdkDao, so the DAO's statements fall
        /// inside the transactions begun here.
        /// </summary>
        private PgConn.ClsPgConn db;
        private ProductDao pdkDao;

        public ProductService()
        {
            db = new PgConn.ClsPgConn(AppFactory.GetDbCnnString());
            pdkDao = new ProductDao();
            pdkDao.db = db;
        }

        //jenis barang
        public DataTable ProductTypeList()
        {
            try
            {
                return pdkDao.ProductTypeList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool IsExistProductTypeCode(string kode)
        {
            try
            {
                // Passes the code through and returns the DAO's bool unchanged, without opening a
                // transaction.
                return pdkDao.IsExistProductTypeCode(kode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ProductTypeAddUpdate(ProductType pt)
        {
            // With no message to inspect, this rolls back only when the DAO call or the commit
            // throws.
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                pdkDao.ProductTypeAddUpdate(pt);
                db.commitTrans();
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string ProductTypeDelete(string kode)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                string ret = pdkDao.ProductTypeDelete(kode);

                // For example, a message of "   " trims to empty and commits, while any non-blank
                // text rolls back and is returned to the caller.
                if(ret.Trim() == string.Empty)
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

        //Master produk
        public DataTable ProductMasterList()
        {
            try
            {
                return pdkDao.ProductMasterList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable ProductLookUpList(string filter)
        {
            try
            {
                return pdkDao.ProductLookUpList(filter);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable FindProductByCode(string productCode)
        {
            try
            {
                return pdkDao.FindProductByCode(productCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GudangList()
        {
            try
            {
                return pdkDao.GudangList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetUomList()
        {
            try
            {
                return pdkDao.GetUomList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ProductMasterAddUpdate(ProductMaster pm)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // The DAO reports a refusal as text instead of throwing. That text both triggers
                // the rollback and becomes the return value.
                string errMsg = pdkDao.ProductMasterAddUpdate(pm);

                if(errMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return errMsg;
            }
            catch(Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }
        public string ProductHppRealUpdate(ProductMaster pm)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // Same pattern as ProductMasterAddUpdate: the trimmed message decides commit or
                // rollback.
                string errMsg = pdkDao.ProductHppRealUpdate(pm);

                if (errMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return errMsg;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }
        public string ProductDelete(int productId)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string errMsg = string.Empty;
            try
            {
                // A non-blank message rolls back whatever the DAO already did for this product id,
                // and the message is returned.
                errMsg = pdkDao.ProductDelete(productId);

                if (errMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return errMsg;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public string ProductStokInitAdd(ProductMaster pm)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            string errMsg = string.Empty;
            try
            {
                // Stock initialisation gets the same blank-means-commit handling, so a non-blank
                // message leaves no partial stock rows committed by this call.
                errMsg = pdkDao.ProductStokInitAdd(pm);

                if (errMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return errMsg;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }

        public DataTable GetStokByProductId(int productId)
        {
            try
            {
                return pdkDao.GetStokByProductId(productId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable ProductPriceList()
        {
            try
            {
                return pdkDao.ProductPriceList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ProductPricingAdd(List<ProductPrice> pcList)
        {
            db.beginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // The whole list goes to the DAO in one call inside one transaction. A non-blank
                // message or an exception rolls back all prices written for the list, and a blank
                // one commits them together.
                string errMsg = pdkDao.ProductPricingAdd(pcList);

                if (errMsg.Trim() == string.Empty)
                {
                    db.commitTrans();
                }
                else
                {
                    db.rollBackTrans();
                }

                return errMsg;
            }
            catch (Exception ex)
            {
                db.rollBackTrans();
                throw ex;
            }
        }


        //Future jika diperlukan harga jual berdasarkan level harga
        public DataTable ProductPriceLevelListByProdId(int ProductId)
        {
            try
            {
                return pdkDao.ProductPriceLevelListByProdId(ProductId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ProductPriceLevelAdd(ProductPrice pc)
        {
            try
            {
                // Returns the DAO's string, but unlike the other string-returning writes, nothing
                // here commits or rolls back on it.
                return    pdkDao.ProductPriceLevelAdd(pc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public decimal ProductPriceLevelDiscountById(int productId ,decimal qty)
        {
            try
            {
                // productId and qty go through as given, and the DAO's decimal is returned
                // unchanged.
                return pdkDao.ProductPriceLevelDiscountById(productId,qty);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ProductPriceLevelDelete(long prodLevelId)
        {
            try
            {
                pdkDao.ProductPriceLevelDelete(prodLevelId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        public string SatuanBarangAddOrUpdate(string KodeSatuan, string NamaSatuan, bool IsNew)
        {
           try
            {
                // IsNew is passed straight to the DAO with the code and name, and no transaction
                // is opened.
                return pdkDao.SatuanBarangAddOrUpdate(KodeSatuan, NamaSatuan, IsNew);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string SatuanBarangDelete(string KodeSatuan)
        {

            try
            {
                return pdkDao.SatuanBarangDelete(KodeSatuan);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public string ProductKonversiAddUpdate(ProductConversi pc)
        {
            try
            {
                // The whole ProductConversi goes to the DAO, and its string result is returned
                // without a transaction.
                return       pdkDao.ProductKonversiAddUpdate(pc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void ProductKonversiDelete(int IdConvert)
        {
            try
            { 
                pdkDao.ProductKonversiDelete(IdConvert);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public void ProductUpdBarcode(List<ProductMaster> itmDets)
        {
            try
            {
                // The full list is handed over in a single DAO call, with no transaction opened
                // around it.
                pdkDao.ProductUpdBarcode(itmDets);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
