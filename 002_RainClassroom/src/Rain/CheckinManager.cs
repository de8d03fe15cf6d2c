/*
 * Fills two observable lists, one of members who checked in and one of members who did not, from
 * the check-in service types. GetCheckinList reads the checked-in members page by page.
 * GetUnCheckinList reads the others in a single call. Both methods clear their list first, so each
 * call replaces the earlier contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Rain.Course;

namespace Rain
{
    public class CheckinManager
    {
        public ObservableCollection<MemberCheckin> CheckinList { get; set; }
        public ObservableCollection<MemberCheckin> UnCheckinList { get; set; }

        public CheckinManager()
        {
            CheckinList = new ObservableCollection<MemberCheckin>();
            UnCheckinList = new ObservableCollection<MemberCheckin>();

        }
        public void GetCheckinList()
        {
            CheckinList.Clear();
            CheckListRet checkinRet = new CheckListRet();
            // Page 1 is fetched first because this response also sets pageSize and totalNum, which
            // the paging below relies on.
            List<MemberCheckin> members= checkinRet.GetCheckList(1, true);
            // The pageSize > 0 check also protects the divisions further down from dividing by
            // zero.
            if (members != null && checkinRet.pageSize>0)
            {
                 
                
                for (int i = 0; i < members.Count; i++)
                {
                      
                    this.CheckinList.Add(members[i]);
                    // The card lookup runs only for members on the first page; members added from
                    // later pages skip it.
                    RainClassroom.Globals.ThisAddIn.Participations.GetCardByUID(Convert.ToInt32(members[i].identityId));
                }

 
                // If everything fits on page 1, no further requests are made.
                if(checkinRet.totalNum <= checkinRet.pageSize)
                {
                    return;
                }

                // pageNum ends up one past the last page, which suits the exclusive loop bound.
                // For totalNum 45 and pageSize 20 it is 45/20+1 = 3, and the remainder 5 raises it
                // to 4, so pages 2 and 3 are fetched. For totalNum 40 it stays 3, so only page 2
                // is fetched.
                int pageNum = checkinRet.totalNum / checkinRet.pageSize + 1;

                if ( checkinRet.totalNum % checkinRet.pageSize != 0 )
                {
                    pageNum++;
                }

                for ( int i = 2; i < pageNum; i++ )
                {
                    CheckListRet checkinRetInner = new CheckListRet();
                    List<MemberCheckin> pageMembers = checkinRetInner.GetCheckList(i, true);
                    // A page that returns null is skipped, and the loop moves on to the next page.
                    if (pageMembers != null)
                    {
                        for (int j = 0; j < pageMembers.Count; j++)
                        {
                            this.CheckinList.Add(pageMembers[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// There is no paging here, so the list holds exactly what one call returns.
        /// </summary>
        public void GetUnCheckinList()
        {
            UnCheckinList.Clear();
            UnCheckListRet uncheckinRet = new UnCheckListRet();
            List<MemberCheckin> members = uncheckinRet.GetUnCheckList();

            if (members != null)
            {
                for (int j = 0; j < members.Count; j++)
                {
                    this.UnCheckinList.Add(members[j]);
                }
            }
        }
    }
}
