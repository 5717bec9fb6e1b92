/*
 * Maps an API alert onto the Alert model, copying title and type and carrying the DTO's Content
 * over as Message.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class AlertConverter : IAlertConverter
{
    public Alert ConvertAlert(AlertDto alertDto)
    {
        return new Alert
        {
            Title = alertDto.Title,
            Message = alertDto.Content,
            Type = alertDto.Type
        };
    }
}
