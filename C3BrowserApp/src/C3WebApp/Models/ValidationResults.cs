/*
 * Three possible validation outcomes: pass, fail or error; PASS is the default (0).
 */
namespace C3WebApp.Models
{
    public enum ValidationResults
    {
        PASS, FAIL, ERROR
    }

}
