using Ganss.Xss;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Strips scripts and other unsafe markup with HtmlSanitizer's default rules.
/// </summary>
public class HtmlService : IHtmlService
{
    private readonly HtmlSanitizer sanitizer = new();

    public string Sanitize(string html) => sanitizer.Sanitize(html);
}
