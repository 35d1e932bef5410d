/*
 * Holds one grid row's height and a flag; default struct equality compares both, which Contains
 * and Remove in RowDefenitions use.
 */
namespace ValraVo.Graphics.V2
{
    public struct RowDefenition
    {
        public double Height { get; set; }

        public bool Float { get; set; }
    }
}
