/*
 * Template access for LVRT marks, plus a rated-value lookup delegate returning success and the
 * value through out.
 */
using MelviRix.Data.Core;
using System.Collections.Generic;

namespace MelviRix.WPF.Controls.Monitor
{
    public delegate bool LVRTRatedValueGetter(string tagNo, out double ratedValue);

    public interface ILVRTMarkTemplateManager
    {
        List<LVRTMarkTemplate> GetTemplates();

        bool SaveTemplate(int id, string name, MarkLVRTParam Param);
    }
}
