/*
 * Data holders for one poll and its answers. Each answer is keyed by question id and carries a
 * star rating, an answer text and a description.
 */
using System;
using System.Collections.Generic;

namespace MyDaltenia
{
    public class PollItem
    {
        public long Pollid;
        public List<PollAnswerItem> Answers = new List<PollAnswerItem>();
    }

    public class PollAnswerItem
    {
        public Guid QuestionId;
        public bool Answerd = false;
        public int Stars = 0;
        public string Answer = "";
        public string Description = "";
    }
}
