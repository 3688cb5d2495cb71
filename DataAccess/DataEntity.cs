/*
 * Plain data holders with no behaviour: InventoryInfo is one counted item, Borrow one lending
 * record and eqReturn one return record. UploadMgr binds each Borrow and eqReturn property to the
 * like-named column when it inserts them into the PC database.
 */
using System;

namespace DataEntity
{
    /// <summary>
    /// One item of the inventory file built for the handheld.
    /// </summary>
    public class InventoryInfo
    {
        public string eqNo { get; set; }
        public string eqName { get; set; }
        public string Department { get; set; }
        public string status { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// 借出单
    /// </summary>
    public class Borrow
    {
        public string EqNo { get; set; }
        public int Count { get; set; }
        public string Booker { get; set; }
        /// <summary>
        /// The one DateTime field; ReturnDate here and date on eqReturn are kept as text.
        /// </summary>
        public DateTime BorrowDate { get; set; }
        public string Receive { get; set; }
        public string ReturnDate { get; set; }
        public string BorrowerAgency { get; set; }
        public string BorrowerDepartment { get; set; }
    }

    /// <summary>
    /// 归还单
    /// </summary>
    public class eqReturn
    {
        public string eqNo { get; set; }
        public string booker { get; set; }
        public int count { get; set; }
        public string receive { get; set; }
        public string date { get; set; }
    }
}
