/*
 * Declares one call that takes an HTML string and returns its sanitized form.
 */
namespace Seltera.Pegasus.Services;

public interface IHtmlService
{
    string Sanitize(string html);
}
