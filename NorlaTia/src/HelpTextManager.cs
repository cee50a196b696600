/*
 * Supplies the help screens' content as two parallel lists of ten entries each: HTML body
 * fragments from GetHelpDescriptionList and plain heading titles from GetHeadingsList. Entry i of
 * one belongs with entry i of the other, so adding, removing or reordering a body means doing the
 * same to Headings. Bodies use p and br tags and named HTML entities, so they need an HTML-capable
 * view to appear as intended. All state lives in instance fields; nothing is static, and each new
 * manager gets its own copies.
 */
using System;
using System.Collections.Generic;

namespace NorlaTia
{
    public class HelpTextManager
    {
		/// <summary>
		/// Body for heading index 0. Its entities &amp;mdash;, &amp;trade; and &amp;not; only
		/// become symbols when the text is rendered as HTML; shown as plain text they appear
		/// literally.
		/// </summary>
		private string str0 = "<p>Put simply, The NorlaTia is...<br />HOPE with INSTRUCTIONS.<br />We all need more HOPE: In the future... our relationships... and to achieve our greatest dreams and goals.<br />We all need INSTRUCTIONS: Specific, step by step ideas for action we can immediately use &mdash; in the moment &mdash; to shape our thinking and lead us to achieve better results.<br />Einstein said it best...<br />Screen Shot 2017-05-12 at 9.34.50 AM.png &not;<br />The NorlaTia is the App you have always wanted. <br />It is a Transparent Learning Engine&trade; where you learn without you even knowing you are learning!<br />The NorlaTia provides ENCOURAGEMENT when you need it most, giving you more HOPE.<br />The NorlaTia provides TRAINING that sharpens your thoughts, making you SMARTER in the moment.</p>";

		/// <summary>
		/// Body for index 1: the &amp;radic; entity draws a root sign before each point, and
		/// &amp;hellip; renders as a single ellipsis character.
		/// </summary>
		private string str1 = "<p><br />&radic; Encouragement all day long to help you live up to your full potential&hellip;<br /><br />&radic; Fresh new ideas to keep you moving in the right direction&hellip;<br /><br />&radic; Motivation, information, inspiration and pure stimulation to help you achieve your dreams and goals&hellip;<br /><br />&radic; The in-the-moment training and skill-building necessary to make the REST of your life the BEST of your life.<br /><br />This is NOT some lame quotation, meditation or life-coaching story-styled App. It is not like anything you have ever seen.<br /><br />Think Harvard meets Disney where the result is powerful knowledge transmitted in highly engaging 10-second training bursts making you instantly SMARTER in the moment.<br /><br /></p>";

		/// <summary>
		/// Body for index 2, by far the longest. The \" sequences are C# escapes that put plain
		/// double quotes into the HTML, and &amp;nbsp; keeps the first number and the word after it
		/// on one line.
		/// </summary>
		private string str2 = "<p>1.&nbsp; Simply Set It&hellip;<br /><br />2. Forget It&hellip;<br /><br />3. Check In when it chimes.<br /><br />Depending on your time settings, you will receive a quiet notification (Tick Tock) that alerts you to the messages emanating from The NorlaTia.<br /><br />You may reset the background and text to your liking in the App Settings, making it highly personal and brilliantly visual.<br /><br />There are just 2 screen sequences...<br /><br />1. The first is always a prelude or warm up to the key idea. It is timed to stay on screen for about 10 seconds, giving you time to read and feel what it is telling you...<br /><br />2. The second is a specific Idea for Action to inform and motivate you.<br /><br />Over the course of a 12 hour day, say from 7 AM to 7 PM, you will receive...<br /><br />5 messages that are principally designed to ENCOURAGE you as your day unfolds. <br /><br />a. The Morning Glow message greets you in the morning...<br />b. A random encouragement that asks you to respond with a text to whatever you are thinking...<br />c. A random encouragement that asks you to respond with a Yes or No styled answer...<br />d. A random encouragement that asks you to respond with an OK -- a click that says \"you get it\"...<br />e. The Evening Gratitude message reminds you that, no matter what, maintaining an Attitude of Gratitude is essential to success, happiness and living a life of meaning and significance.<br /><br />Then, you will receive 8 messages that are designed to build success-critical SKILLS over the course of your busy day.<br /><br />These messages come from the extensive ELNODOR Training Database and are spaced out over the day so as to not overwhelm you with lots of extraneous information -- just what you need to know about improving a specific area of your performance.<br /><br />Each message is encoded to a specific Color-coded area, and within that, a specific Factor that influences the intensity of that Color.<br />DarkPrismColors.jpg &not;<br /><br /><br />For example, you might receive a key idea to build your Goal Setting skills, such as Factor 4C: I set my goals so they are directly aligned with my life's missions.<br /><br />Or a message about how to Optimize your precious time, such as Factor 9B: I make my minutes matter by eliminating time wasters whenever I find them. <br /><br />The NorlaTia contains over 10,000 key ideas -- from the best brains who ever lived -- on how to become SMARTER and more PRODUCTIVE in the moment.<br /><br />These 8 sequences become a very POWERFUL training regimen designed to do only one thing: Shape your thoughts towards greater results.<br /><br />We call it Transparent Learning -- learning without you even knowing you are learning something important!<br /><br />Simply invest the 10 seconds to respond, think and engage and you not just have a more positive outlook, you will become substantially more powerful -- personally and professionally.<br /><br />To fully understand the power behind your personal NorlaTia, please visit ZalteTo.example/Actual to take your full ELNODOR NorlaTia Test. In 20 minutes you will know exactly what you must do differently to achieve the success you desire and the results you want.<br /><br /><br /></p>";

		/// <summary>
		/// Body for index 3; &amp;rsquo; renders as a curly apostrophe, alongside &amp;mdash;
		/// dashes and &amp;hellip; ellipses.
		/// </summary>
		private string str3 = "<p>The NorlaTia is the fastest and easiest way to learn, remember, and master the success-critical skills for higher achievement. The NorlaTia contains THOUSANDS of the best ideas &mdash; from 5,000 years of wisdom, advice, and pure knowledge &mdash;from the best authorities who ever lived. We take all those gems of wisdom off the shelf and inject them into your life &mdash; 10-seconds at a time, all day long.<br /><br />Because it is brain-training&hellip; skill-building&hellip; and personal coaching all in one simple App that&rsquo;s with you all day long.<br /><br />The NorlaTia turns your Smartphone into a success guide, advisor, and mentor. It shapes your thoughts&hellip; helping you see all the possibilities, potentialities, and opportunities coming to you during your busy day.<br /><br />Because you receive a constant flow of positive new ideas &mdash; from over 10,000 unique, 10-second training sequences &mdash; The NorlaTia shapes your thoughts and influences your choices and actions in real time.<br /><br />&radic; You get more DONE&hellip;<br /><br />&radic; You produce better RESULTS&hellip;<br /><br />&radic; You become more SUCCESSFUL.</p>";

		/// <summary>
		/// Body for index 4: an opening line followed by three points, each led by the &amp;radic;
		/// sign.
		/// </summary>
		private string str4 = "<p>The NorlaTia is for anyone who wants to achieve more and get ahead faster&hellip;<br /><br />&radic; It&rsquo;s for people who have little ACCESS to real training and coaching &mdash; especially single moms working 2 jobs or the small business owner who is usually stressed-out, burned-out and running on empty.<br /><br />&radic; It&rsquo;s for people who are at the TOP of their game and want to continue to grow&hellip;<br /><br />&radic; It&rsquo;s for people who believe their best days are behind them and are losing HOPE they will ever see the success they so richly desire.</p>";

		/// <summary>
		/// Body for index 5; it uses the same entities as index 1 plus &amp;mdash;.
		/// </summary>
		private string str5 = "<p>An idea provides the energy to engage with opportunity &mdash; it lets you see through the blur and electrifies your imagination, changing your point of view and lighting your inner fire.<br /><br />Imagine a coach that is always with you&hellip; a trusted confidant who whispers powerful suggestions into your ear as you go through the day.<br /><br />Imagine the power of a daily flow of great IDEAS, all simply presented in 10-second training sequences.<br /><br />&radic; Ideas that shape your thoughts.<br /><br />&radic; Ideas that give you encouragement, motivation, and confidence.<br /><br />&radic; Ideas that are timed for instant use&hellip; instant integration&hellip; an instant change in your thoughts and actions.<br /><br />Your NorlaTia is a Time Machine that will snatch back time that is ordinarily wasted and turn it into a highly productive learning experience. It encourages, motivates and inspires you to live up to your full potential.</p>";

		/// <summary>
		/// Body for index 6, which uses only br breaks and no named entities.
		/// </summary>
		private string str6 = "<p>ZalteTo.example is the world's leading producer of virtual training products exclusively focused on personal and professional EXCELLENCE.<br /><br />Our mission is make Excellence the prevailing attitude across the world.<br /><br />You produce greater results... you are more successful.<br /><br />More successful at what you LOVE to do... you are happier.</p>";

		/// <summary>
		/// Body for index 7, the shortest; it still holds its place in the list so that every later
		/// body stays aligned with its heading.
		/// </summary>
		private string str7 = "<p>Finally...</p>";

		/// <summary>
		/// Body for index 8; it ends with two br breaks inside the paragraph, so blank space
		/// follows the last sentence.
		/// </summary>
		private string str8 = "<p>ZalteTo, Inc. is the world's leading publisher of virtual training products exclusively focused on personal and professional excellence. Over the past 25 years, we have helped millions of people. We can and will help you.<br /><br />This is not just a promise. It is our unconditional guarantee.<br /><br />ELNODOR is all about the Intentional Pursuit of Excellence through the systematic, sequential process of Self-Measurement... Self-Assessment... and Self-Improvement.<br /><br />ELNODOR is a fundamental engine for personal and professional growth... an important discipline built around the idea that when excellence becomes your prevailing attitude, you succeed.<br /><br />Allow mediocrity to rule, you struggle with failed hopes, dreams and expectations.<br /><br />You've heard of the 7 Habits of Highly Effective People, but what you might not realize is that there is a SINGLE habit responsible for high achievement: The Excellence Habit&trade;.<br /><br /></p>";

		/// <summary>
		/// Body for index 9, the last; both the heading and the body lists stop here at ten
		/// entries.
		/// </summary>
		private string str9 = "<p>The Excellence Habit is the conditioned response to consistently and AUTOMATICALLY do the Right Things... for the Right Reasons... in the Right Way... at the Right Time &mdash; WITHOUT THINKING.<br />It is the instinctive and intuitive propensity to INTENTIONALLY choose Excellence over Mediocrity in every choice you make and every action you take. Because EVERYTHING matters!<br /><br />This single habit is the source of Leadership excellence... high self-esteem and confidence... mental toughness... resilience... and the will to succeed in the face of daunting adversity.<br /><br />This habit guarantees that you get more from every minute in your day &mdash; making your day work better. You get more of the right things done. You produce exceptional results.<br /><br />Your life is easier and better balanced &mdash; having something to show each day from all your hard work.<br /><br />Ultimately, this single habit is the source of all wealth, power and happiness.<br /><br />The good news is that you can develop The Excellence Habit&trade; in just 100 days flat!<br /><br />If you are serious about personal development, take a moment to learn more about our 100 Day Excellence Habit&trade; Challenge. This is simply the fastest and easiest way to learn, remember and master the success-critical skills you need to thrive. Go to Excellence.RenreNix.example to learn more.</p>";

		/// <summary>
		/// Ten titles in the same order as str0 to str9. The list is created once per instance, and
		/// every call to GetHeadingsList hands out this same object.
		/// </summary>
		private List<string> Headings = new List<string> { "What is the NorlaTia", "You will receive...", "How to use your personal NorlaTia", "Why NorlaTia is the World's Smartest App?", "Why Me?", "Just One Good Idea Can Change Everything...", "The NorlaTia is a Transparent Learning Engine ~You learn without even Knowing you are learning!", "Making the world more successful and happier can only be a good thing:)", "A word about WHO we are and WHAT we DO!", "What is the Excellence Habit?" };

		/// <summary>
		/// Builds a fresh list on every call, so a caller may add to or remove from the result
		/// without affecting the next call; the strings themselves are immutable.
		/// </summary>
		public List<string> GetHelpDescriptionList()
		{
			List<string> helpTextsList = new List<string>();

			// Insert at an index equal to the current count appends, so these calls behave like
			// Add in sequence. Reordering them breaks that: if Insert(5, ...) ran while the list
			// held four items, it would throw ArgumentOutOfRangeException.
			helpTextsList.Insert(0, str0);
			helpTextsList.Insert(1, str1);
			helpTextsList.Insert(2, str2);
			helpTextsList.Insert(3, str3);
			helpTextsList.Insert(4, str4);
			helpTextsList.Insert(5, str5);
			helpTextsList.Insert(6, str6);
			helpTextsList.Insert(7, str7);
			helpTextsList.Insert(8, str8);
			helpTextsList.Insert(9, str9);

			return helpTextsList;
		}

		/// <summary>
		/// Returns the field itself rather than a copy, so any change a caller makes shows up in
		/// every later call on this instance and can break the index match with the bodies.
		/// </summary>
		public List<string> GetHeadingsList()
		{
			return Headings;
		}
    }
}
