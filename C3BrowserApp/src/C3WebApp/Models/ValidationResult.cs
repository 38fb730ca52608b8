/*
 * A validation outcome with its description; both start unset.
 */
namespace C3WebApp.Models
{
    public class ValidationResult
    {
        public ValidationResults Result { get; set; }

        public string ResultDescription { get; set; }

    }
}
