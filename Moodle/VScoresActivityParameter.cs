/*
 * Name/value string pair, held in VScoresActivityAPI.vpParams lists.
 */
namespace Moodle
{
    public class VScoresActivityParameter
    {
        public string name;
        public string value;
    }
}
