/*
 * Matches an enterprise's accounting subjects against text rules and collects the subjects each
 * rule selects. Analyze takes every rule whose Number equals the model's. AllExpressions parses
 * each rule line into code-prefix regexes and name contains or equals tests, and MatchPatters runs
 * them over the enterprise list through WhereFun and MutiConditional. Matches pass through
 * FilterList, which drops any subject with a mapped ancestor or descendant, then take the line's
 * Color and Opacity and accumulate in resultList. GetMappingSubjects filters that accumulation
 * once more, so it belongs after Analyze and reflects only the latest Analyze call, which clears
 * resultList first.
 */
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sjzl
{
    public class Parser
    {
        /// <summary>
        /// Rule rows; each has a Number tying it to a subject, a Rule expression line, and the
        /// Color and Opacity given to whatever that line matches.
        /// </summary>
        private List<SubjectInfo> rules = new List<SubjectInfo>();
        /// <summary>
        /// Subjects searched by the rules, and the tree used for parent and child lookups through
        /// Number and ParentNumber; it is replaced only when Analyze gets a non-empty list, so an
        /// empty call keeps the previous one.
        /// </summary>
        private List<SubjectInfo> entrepriseList = new List<SubjectInfo>();
        /// <summary>
        /// Filtered matches of every rule line in the current Analyze call; the same subject can be
        /// added more than once if several lines select it.
        /// </summary>
        private List<SubjectInfo> resultList = new List<SubjectInfo>();
        /// <summary>
        /// Stores the caller's list itself; Analyze reads it on every call.
        /// </summary>
        public Parser(List<SubjectInfo> rules)
        {
            this.rules = rules;
        }
        /// <summary>
        /// 获取匹配的科目
        /// </summary>
        /// <returns></returns>
        public List<SubjectInfo> GetMappingSubjects()
        {
            // Sorting by code length puts children before parents, so FilterList keeps a child
            // first and then drops its parent as having a mapped descendant.
            List<SubjectInfo> values = resultList.OrderByDescending(x => x.Number.Length).ToList();
            // Sorting again is needed because resultList holds the matches of several lines
            // appended one after another.
            List<SubjectInfo> results = FilterList(values);
            return results;
        }
        /// <summary>
        /// 分析会计科目，得到匹配科目
        /// </summary>
        /// <param name="model"></param>
        /// <param name="subjects"></param>
        /// <returns></returns>
        public bool Analyze(SubjectInfo model, List<SubjectInfo> entrepriseList)
        {
            // Cleared before the empty-list check, so a call with no enterprise subjects also
            // leaves GetMappingSubjects with nothing.
            resultList.Clear();
            bool result = false;
            if (entrepriseList == null || entrepriseList.Count == 0)
            {
                return result;
            }
            this.entrepriseList = entrepriseList;
            // Several rule rows can share the model's Number and each is evaluated; when none is
            // found the result stays false.
            List<SubjectInfo> list = rules.Where(x => x.Number == model.Number).ToList();
            List<bool> bools = new List<bool>();
            if (list != null && list.Count > 0)
            {
                foreach (SubjectInfo item in list)
                {
                    // Trimmed before parsing; the prefixes 1S, 2C and 2E and the skip marker E
                    // are matched without regard to case.
                    string line = item.Rule.Trim();
                    if (string.IsNullOrWhiteSpace(line)
                        || line.Equals("E", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Each line carries its own Color and Opacity, which MatchPatters writes onto
                    // the subjects that line selects.
                    ExpressionInfo exp = new ExpressionInfo
                    {
                        Line = line,
                        Color = item.Color,
                        Opacity = item.Opacity
                    };
                    bools.Add(AllExpressions(exp));
                }
            }
            // True when at least one line selected a subject; skipped lines add no entry, so a
            // model whose lines are all blank or E gives false.
            result = bools.Any(x => x);
            return result;
        }
        /// <summary>
        /// 分析整个表达式
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        private bool AllExpressions(ExpressionInfo exp)
        {
            string line = exp.Line;
            bool result = false;
            //分割成多个
            string[] rexs = line.Split(new string[] { "]|[", "]&[" },
                StringSplitOptions.RemoveEmptyEntries);
            // One ]&[ anywhere makes the whole line AND, even if other segments are joined by ]|[;
            // e.g. [1S=10|11]&[2C=abc] splits into [1S=10|11 and 2C=abc], and both must hold.
            bool isAndExpression = line.Contains("]&[") ? true : false;
            List<PatternInfo> patterns = new List<PatternInfo>();
            //遍历每个表达式
            for (int i = 0; i < rexs.Length; i++)
            {
                //format: 1S = [^2031|^2056], remove first and last char
                string exp2 = rexs[i].Trim(new char[] { '[', ']' });
                // A value containing = splits into more than two parts and the segment is ignored,
                // as is one with an empty side.
                string[] keyValue = exp2.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                //remove [ and ],split = 
                if (keyValue != null && keyValue.Length == 2)
                {
                    // Upper-cased so 1s, 2c and 2e work too; the StartsWith tests below also
                    // accept longer keys that begin with these.
                    string type = keyValue[0].ToUpperInvariant();
                    //split |,&
                    string[] valuesArr = keyValue[1].Split(new char[] { '|',
                        '&'}, StringSplitOptions.RemoveEmptyEntries);
                    // One & anywhere in the value part makes all its values AND, so | and & cannot
                    // be mixed within one segment.
                    bool isAndValue = keyValue[1].Contains("&");
                    if (valuesArr.Length == 0)
                    {
                        // An empty value part such as 1S=| fails the whole line at once, before
                        // any matching and without adding to resultList.
                        return result;
                    }
                    string value = "";
                    // value is used only by the 1S pattern: OR values are joined with a trailing
                    // |, e.g. 10|11 gives 10|11| and then ^(10|11); AND values are concatenated,
                    // so 10&11 gives ^(1011).
                    for (int index = 0; index < valuesArr.Length; index++)
                    {
                        if (isAndValue)
                        {
                            value += valuesArr[index];
                        }
                        else
                        {
                            value = value + valuesArr[index] + "|";
                        }
                    }
                    PatternInfo p = new PatternInfo();
                    //科目编码
                    if (type.StartsWith("1S"))
                    {
                        // Anchored only at the start, so a code pattern also matches every longer
                        // code beginning with the value, e.g. ^(10) matches 1001.
                        p.Pattern = string.Format("^({0})", value.Trim(new char[] { '|' }));
                        p.Type = 1;
                    }
                    //科目名称 包含
                    else if (type.StartsWith("2C"))
                    {
                        // Name tests use the raw values and this segment's own AND or OR in
                        // MutiConditional.
                        p.Values = new List<string>(valuesArr);
                        p.IsAnd = isAndValue;
                        p.Type = 2;
                    }
                    //科目名称 等于
                    else if (type.StartsWith("2E"))
                    {
                        p.Type = 3;
                        p.Values = new List<string>(valuesArr);
                        p.IsAnd = isAndValue;
                    }
                    else
                    {
                        // Unknown keys add no pattern, so they neither pass nor fail an AND line.
                        continue;
                    }
                    patterns.Add(p);
                }
            }
            exp.IsAnd = isAndExpression;
            exp.Patterns = patterns;
            result = MatchPatters(exp);
            return result;
        }

        /// <summary>
        /// 匹配每条表达式
        /// </summary>
        /// <param name="exp"></param>
        ///根据表达式规则变换表达式，如：[1S=[A|B]]|[2C=[test]]    --->>是否为AND
        ///将 1S  转为  ：^1213 
        ///[2C=[高速|收费站]|[南宁]]                                 --->>是
        ///    高速  和 收费站 是或，南宁分配项是且                   --->>是
        ///[1S=[A|B]]&[2C=[高速|收费站]|[南宁]]                        --->>否
        ///    将该表达式拆分为多个单条表达式
        ///    [1S=[A|B]]  &  [2C=[高速|收费站]|[南宁]]           --->>是
        ///    if 科目编码 = 科目编码 & 科目名称 Contains 高速 
        ///     && 科目名称 Contains [南宁] return true
        /// <returns></returns>
        private bool MatchPatters(ExpressionInfo exp)
        {
            bool isAndExpression = exp.IsAnd;
            List<PatternInfo> patterns = exp.Patterns;
            bool result = false;
            // A line with no usable segment matches nothing and leaves resultList as it is.
            if (patterns.Count == 0)
            {
                return result;
            }

            //存在父和子，保留子
            List<SubjectInfo> results = entrepriseList
                .Where(x => WhereFun(x, isAndExpression, patterns))
                .OrderByDescending(x => x.Number.Length)
                .ToList();
            // Subjects that sit above or below an IsMapping subject are dropped here even if that
            // relative was not matched by this line.
            List<SubjectInfo> entityList = FilterList(results);
            result = entityList.Count > 0;
            // These are the shared enterprise objects, so a subject picked by several lines ends
            // with the Color and Opacity of the last one.
            entityList.ForEach(x => x.Opacity = exp.Opacity);
            entityList.ForEach(x => x.Color = exp.Color);
            resultList.AddRange(entityList);
            return result;
        }
        /// <summary>
        /// 往上级递归，判断是否存在上级映射
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool IsUpMapping(SubjectInfo item)
        {
            bool result = false;
            // SingleOrDefault throws InvalidOperationException if two subjects share the parent
            // code; finding no parent ends the walk with false.
            SubjectInfo tempParent = entrepriseList.SingleOrDefault(x => x.Number == item.ParentNumber);
            while (tempParent != null)
            {
                // IsTempMapping counts too, so an item kept earlier in the same FilterList pass
                // blocks its descendants.
                bool isMapping = tempParent.IsMapping || tempParent.IsTempMapping;
                if (isMapping)
                {
                    result = true;
                    break;
                }
                tempParent = entrepriseList.SingleOrDefault(x => x.Number == tempParent.ParentNumber);
            }
            return result;
        }
        /// <summary>
        /// Output of IsDownMapping, which sets it but never clears it; FilterList resets it before
        /// each item.
        /// </summary>
        private bool _tempDownMapping = false;
        /// <summary>
        /// 递归，判断是否存在下级映射
        /// </summary>
        /// <param name="item"></param>
        private void IsDownMapping(SubjectInfo item)
        {
            // Searches the whole subtree and does not stop at the first mapped child.
            IEnumerable<SubjectInfo> children = entrepriseList.Where(x => x.ParentNumber == item.Number);
            foreach (var child in children)
            {
                if (child.IsMapping || child.IsTempMapping)
                {
                    _tempDownMapping = true;
                }
                IsDownMapping(child);
            }
        }
        /// <summary>
        /// Keeps items that have no mapped ancestor or descendant. Each item kept is marked
        /// IsTempMapping, so with the list sorted longest code first, a child is kept and its
        /// parent, processed later, is dropped.
        /// </summary>
        private List<SubjectInfo> FilterList(List<SubjectInfo> list)
        {
            List<SubjectInfo> result = new List<SubjectInfo>();
            // Marks from an earlier FilterList call are cleared on the enterprise list and on the
            // passed list, so only IsMapping and this pass count.
            entrepriseList.ForEach(x => x.IsTempMapping = false);
            list.ForEach(x => x.IsTempMapping = false);
            _tempDownMapping = false;
            // Example: with 100101 under 1001 and neither IsMapping, 100101 comes first, finds no
            // mapped relative and is kept and marked; 1001 then finds that marked child and is
            // dropped with IsMappingParent set.
            foreach (SubjectInfo item in list)
            {
                //判断是否存在上级映射
                bool isUpMapping = IsUpMapping(item);
                _tempDownMapping = false;
                //递归判断，存在下级映射
                IsDownMapping(item);
                bool isMapping = isUpMapping || _tempDownMapping;
                // Set before later items are checked, so ancestors that come later see this item
                // as a mapped descendant and are dropped.
                item.IsTempMapping = !isMapping;
                // IsMappingParent is set on every item checked, recording which ones were dropped.
                item.IsMappingParent = isMapping;
                if (!item.IsMappingParent)
                {
                    result.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// LINQ调用分割后的每条表达式
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private bool WhereFun(SubjectInfo sub, bool isAndExpression, List<PatternInfo> patterns)
        {
            bool result = false;
            List<bool> bools = new List<bool>();
            foreach (PatternInfo pattern in patterns)
            {
                // Type 1 tests the code; types 2 and 3 both go to MutiConditional, which tells
                // contains from equals by Type.
                if (pattern.Type == 1)
                {
                    bools.Add(Regex.Match(sub.Number, pattern.Pattern).Success);
                }
                else if (pattern.Type == 2)
                {
                    bools.Add(MutiConditional(sub.Name, pattern));
                }
                else if (pattern.Type == 3)
                {
                    bools.Add(MutiConditional(sub.Name, pattern));
                }
            }
            //and , all true; or , any true
            if (isAndExpression)
            {
                // Every pattern yields one entry, so for AND all segments must hold and for OR one
                // is enough.
                result = bools.All(x => x);
            }
            else
            {
                result = bools.Any(x => x);
            }
            return result;
        }
        //[2C=[高速|收费站]|[南宁]]
        /// <summary>
        /// 匹配科目名称
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        private bool MutiConditional(string input, PatternInfo pattern)
        {
            bool result = false;
            List<bool> bools = new List<bool>();
            foreach (string item in pattern.Values)
            {
                if (pattern.Type == 2)
                {
                    // string.Contains is an ordinal, case-sensitive test.
                    bools.Add(input.Contains(item));
                }
                else if (pattern.Type == 3)
                {
                    // Type 3 needs the whole name to equal the value exactly.
                    bools.Add(input == item);
                }
            }
            // For example 2C=a&b needs both a and b in the name, while 2C=a|b needs either.
            if (pattern.IsAnd)
            {
                result = bools.All(x => x);
            }
            else
            {
                result = bools.Any(x => x);
            }
            return result;
        }
    }
}
