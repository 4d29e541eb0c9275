/*
 * Thirteen public char fields, W00 through W12, in a plain value type with no behaviour of its
 * own.
 */
namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
    public struct JE
    {        
        public char W00; 
        public char W01;  
        public char W02;  
        public char W03;  
        public char W04;  
        public char W05;  
        public char W06;  
        public char W07;  
        public char W08;  
        public char W09;  
        public char W10;  
        public char W11;  
        public char W12;
    }
}
