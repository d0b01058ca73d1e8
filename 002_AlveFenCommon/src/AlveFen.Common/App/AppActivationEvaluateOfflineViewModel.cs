/*
 * Holds an offline evaluation key as five dash-joined segments, each cut to five characters, and
 * takes the identification and random keys from the parent view model; OnCreate registers every
 * injection handler before loading the key from Activation.
 */
#region Using

using System;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Common.Mvc;

#endregion

namespace AlveFen.Common.App
{
    /// <summary>
    /// 离线评估激活视图模型
    /// </summary>
    public class AppActivationEvaluateOfflineViewModel : RichViewModel
    {
        /// <summary>
        /// 获取或设置评估密钥，一般由应用程序激活方法或由控制器提供
        /// </summary>
        public string EvaluationKey { get => AsDynamic.EvaluationKey; set => AsDynamic.EvaluationKey = value; }

        /// <summary>
        /// 重写属性赋值
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            RegisterValueInjection("IdentificationKey", (p, v) => Parent.AsDynamic.IdentificationKey);
            RegisterValueInjection("RandomKey", (p, v) => Parent.AsDynamic.RandomKey);
            MvcViewModel.InjectionHandler evalSeg = (p, v) =>
            {
                // A null value or one of five characters or fewer passes through unchanged; longer
                // text keeps its first five characters, so "ABCDEFG" becomes "ABCDE".
                if (v == null || (v as string).Length <= 5)
                    return v;
                else
                    return (v as string).Substring(0, 5);
            };
            RegisterValueInjection("EvaluationKey1", evalSeg, null);
            RegisterValueInjection("EvaluationKey2", evalSeg, null);
            RegisterValueInjection("EvaluationKey3", evalSeg, null);
            RegisterValueInjection("EvaluationKey4", evalSeg, null);
            RegisterValueInjection("EvaluationKey5", evalSeg, null);
            // The first handler joins the five segments with dashes; the second splits the value
            // it receives back into them.
            RegisterValueInjection("EvaluationKey", (p, v) => (p as dynamic).EvaluationKey1 + "-" + (p as dynamic).EvaluationKey2 + "-" + (p as dynamic).EvaluationKey3 + "-" + (p as dynamic).EvaluationKey4 + "-" + (p as dynamic).EvaluationKey5, (p, v) =>
           {
               // A null value is treated as empty, and "ABCDE-FGHIJ" fills EvaluationKey1 and
               // EvaluationKey2.
               string[] segs = (v as string ?? "").Split('-');
               for (int i = 0; i < segs.Length; i++)
               {
                   this["EvaluationKey" + (i + 1).ToString()] = segs[i];
               }
               return v;
           }
            );
            // This runs after registration so the assigned key goes through the splitting handler.
            EvaluationKey = Activation.EvaluationKey;
        }
    }
}
