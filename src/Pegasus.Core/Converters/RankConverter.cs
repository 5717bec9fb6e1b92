/*
 * Maps an API rank record to a rank model, keeping only its name.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class RankConverter : IRankConverter
{
    public Rank ConvertRank(RankDto rankDto)
    {
        return new Rank { Name = rankDto.Name };
    }
}
