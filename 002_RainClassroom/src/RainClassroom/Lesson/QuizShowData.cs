/*
 * Value type carrying a quiz's name, a number and an index.
 */
using System;
using Microsoft.Win32;

namespace RainClassroom.Lesson
{
    public struct QuizShowData
    {
        public string Name;
        public int Num;
        public int Index;
    }
}
