/*
 * Carries a heater id and a new product name, plus a flag marking a wall controller rename.
 */
namespace ConfigR.Model
{
    public class RenameProductRequest
    {
        public string HeaterId { get; set; }
        public string NewProductName { get; set; }
        public bool IsRenamingWallController { get; set; }
    }
}
