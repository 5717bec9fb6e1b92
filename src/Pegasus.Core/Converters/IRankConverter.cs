/*
 * Declares the mapping from an API rank record to the rank model.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IRankConverter
{
    Rank ConvertRank(RankDto rankDto);
}
