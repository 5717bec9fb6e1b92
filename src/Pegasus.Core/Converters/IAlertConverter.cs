/*
 * Declares the mapping from an API alert record to the alert model.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IAlertConverter
{
    Alert ConvertAlert(AlertDto alertDto);
}
