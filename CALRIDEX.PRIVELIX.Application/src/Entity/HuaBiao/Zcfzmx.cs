/*
 * A plain row holder with text HC, XM and BZ plus six decimal amounts; the decimals are not
 * nullable, so an unset amount reads as 0 rather than null.
 */
using System;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.HuaBiao
{
    public class Zcfzmx
    {
        public String HC { get; set; }

        public String XM   {get;set; }

        public   decimal QCYE   {get;set; }

        public   decimal JFJE   {get;set; }

        public   decimal DFJE   {get;set; }

        public   decimal   QMYE   {get;set; }

        public decimal TZS { get; set; }

        public   decimal   SDS   {get;set; }

        public   String   BZ   {get;set; }
    }
}
