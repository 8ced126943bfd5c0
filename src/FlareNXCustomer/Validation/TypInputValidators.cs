/*
 * Per-value validation for user input. A UserSetValue holds an ordered list of ValidationRule
 * objects. LaserValueValidator checks input against those rules and records either the first
 * failure's message or the accepted value. RuleLibrary supplies shared static rule instances, and
 * MaxNumberRule and MinNumberRule build integer range checks.
 */
using Solrovio.Software.Utils.WpfHelpers.ViewModel;
using FlareNXCustomer.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FlareNXCustomer.Validation
{
    public class UserSetValue : ViewModelBase
    {
        public bool HasError
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        public string ErrorMessage
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }

        public object Value
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }

        public List<ValidationRule> Rules { get; set; } = new List<ValidationRule>();

        /// <summary>
        /// Clears only Value; HasError and ErrorMessage keep their last state.
        /// </summary>
        public void Reset()
        {
            Value = string.Empty;
        }
    }

    public class LaserValueValidator
    {
        public bool Validate(UserSetValue prop, object input)
        {
            if (prop == null)
                return false;

            // Rules run in list order and stop at the first failure, so only that rule's message
            // is shown. An empty Rules list accepts any input.
            foreach (var rule in prop.Rules)
            {
                if (!rule.Rule(input))
                {
                    prop.ErrorMessage = rule.ErrorMessage;
                    prop.HasError = true;
                    return false;
                }
            }

            prop.ErrorMessage = string.Empty;
            // Value changes only on success; a rejected input leaves the previous accepted value
            // in place.
            prop.Value = input;
            prop.HasError = false;
            return true;
        }

    }

    public static class RuleLibrary
    {
        /// <summary>
        /// Static instances are shared by every UserSetValue that adds them to its Rules.
        /// </summary>
        public static ValidationRule NoEmptyString = new ValidationRule
        {
            ErrorMessage = Resources.NoEmptyValues,
            Rule = obj =>
            {
                var input = obj.ToString();
                // Rejects null-text, empty and whitespace-only strings, for example "   ".
                return !(string.IsNullOrEmpty(input) || string.IsNullOrWhiteSpace(input));
            }
        };

        public static ValidationRule NotBelow0 = new MinNumberRule(0);

        public static ValidationRule IntContainsOnlyNumbers = new ValidationRule
        {
            ErrorMessage = Resources.OnlyInts,
            Rule = obj => obj.ToString().All(i => char.IsDigit(i) || i == '-'),
            TypesApplied = new List<Type> { typeof(int) }
        };



        public static ValidationRule DoubleOrInt = new ValidationRule
        {
            ErrorMessage = Resources.MustBeNumber,
            Rule = obj => double.TryParse(obj.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out _),
            TypesApplied = new List<Type> { typeof(int) }
        };
    }

    public class MaxNumberRule : ValidationRule
    {

        public int MaxNum { get; set; }
        public MaxNumberRule(int max)
        {
            MaxNum = max;
            ErrorMessage = $"{Resources.MaxValue} {max}";
            // MaxNum is read when the rule runs, so later changes to it affect the check but not
            // the stored ErrorMessage. With max 10, "10" passes, while "11", "10.5" and "abc"
            // fail.
            Rule = input =>
            {
                if (int.TryParse(input.ToString(), out var num))
                    if (num <= MaxNum)
                        return true;
                return false;
            };

            TypesApplied = new List<Type> { typeof(int) };
        }
    }

    public class MinNumberRule : ValidationRule
    {
        public int MinNum { get; set; }
        public MinNumberRule(int min)
        {
            MinNum = min;
            ErrorMessage = $"{Resources.MinValue} {MinNum}";
            Rule = input =>
            {
                // Non-integer text fails. With min 0, "0" passes and "-1" fails.
                if (int.TryParse(input.ToString(), out var num))
                    if (num >= MinNum)
                        return true;
                return false;
            };

            TypesApplied = new List<Type> { typeof(int) };
        }
    }

    public class ValidationRule
    {
        public string ErrorMessage { get; set; }
        public Func<object, bool> Rule { get; set; }

        public List<Type> TypesApplied { get; set; } = new List<Type>();
    }
}
