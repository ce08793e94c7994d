/*
 * Holds a sonar head's name and frequency text, both fixed at construction.
 */
namespace FENBETO
{
    public class HeadInfo
    {
        public string Name { get; private set; }

        public HeadInfo(string name, string freq)
        {
            Name = name;
            Frequency = freq;
        }

        public string Frequency { get; private set; }
    }
}
