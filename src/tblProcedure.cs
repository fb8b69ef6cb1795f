/*
 * Plain property holder pairing an Id with procedureName, dllFile, className and outputFolder
 * strings.
 */
namespace Library
{
    public class tblProcedure
    {
        public int Id { get; set; }
        public string procedureName { get; set; }
        public string dllFile { get; set; }
        public string className { get; set; }
        public string outputFolder { get; set; }
    }
}
