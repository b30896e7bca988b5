/*
 * Holds an int record number and a Guid; while unset, they read as zero and Guid.Empty.
 */
using System;

namespace NormeNo
{
    public class EvrakPrimaryKey
    {
        private int mikroRecNo;
        private Guid mikroGuid;

        public int MikroRecNo { get => mikroRecNo; set => mikroRecNo = value; }
        public Guid MikroGuid { get => mikroGuid; set => mikroGuid = value; }
    }
}
