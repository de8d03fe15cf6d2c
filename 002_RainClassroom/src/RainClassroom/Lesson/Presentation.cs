/*
 * Presentation model built from a lesson that adds slide lists and request fields to
 * PresentationBase. UserID and Auth are read from the active user on every access rather than
 * stored. Version is fixed, and Language is the culture name ResourcesManager is currently using.
 */
using Newtonsoft.Json;
using Rain;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RainClassroom.Lesson
{
    public class Presentation : Rain.Data.Lesson.PresentationBase, Rain.Data.IRainAPI
    {
        /// <summary>
        /// Image sources keyed by string; JsonIgnore keeps them out of serialized output.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, ImageSource> SlideImgSrcs = new Dictionary<string, ImageSource>();

        private List<Slide> _slides = new List<Slide>();
        public Presentation(RainLesson lesson) : base(lesson)
        {

        }
        public List<Slide> Slides
        {
            get
            {
                return _slides;
            }
        }
        public int UserID
        {
            get
            {
                return Globals.ThisAddIn.ActiveUser.UserID;
            }
        }
        public string Auth
        {
            get
            {
                return Globals.ThisAddIn.ActiveUser.Auth;
            }
        }
        public string Version
        {
            get
            {
                return "1.6";
            }
        }
        public string Language
        {
            get
            {
                return ResourcesManager.CurrentUsedCultureName;
            }
        }
    }
}
