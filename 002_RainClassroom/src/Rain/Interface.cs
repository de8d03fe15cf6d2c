/*
 * Declares internal contracts for id-based data loading and for attaching a parent Window, plus
 * string constants naming the kinds of wordle.
 */
using System.Windows;

namespace Rain
{
    interface ILoadingData
    {
        void SetLoadingData(int id);
        void ShowDataResult();
        void ClearData();
        bool IsDataCollectComplete();
    }

    interface IWin
    {
        void SetParent(Window win);
    }
    public static class WordleType
    {
        public const string PostWordle = "post";
        public const string DanmuWordle = "danmu";
        public const string SubjWordle = "subjective";
    }
}
