/*
 * Carries three integers, EmojiCode, ECount and TimerN, each kept in a backing field and assigned
 * through the base Set helper; nothing here ties them together.
 */
namespace Rain
{
    public class EmojiVM : BaseVM
    {
        private int _emojiCode;
        public int EmojiCode { get { return _emojiCode; } set { Set(ref _emojiCode, value); } }
        private int _eCount;
        public int ECount { get { return _eCount; } set { Set(ref _eCount, value); } }
        private int _timerN;
        public int TimerN { get { return _timerN; } set { Set(ref _timerN, value); } }
    }
}
