#!/bin/sh
# Stand-in for a test module. The real modules are other programs of a larger suite that test
# the processor; they are not here. This one waits the time it is given, writes a results file
# and ends with the code that -exit asks for (0 when absent).
#   -s N, -m N, -hrs N   time to wait
#   -resultName FILE     its results file (default: <own name less .sh>_Results.txt)
#   -exit N              its exit code
name=$(basename "$0" .sh)
params="$*"
seconds=0
code=0
results=${name}_Results.txt
while [ $# -gt 0 ]; do
    case $1 in
        -s) seconds=$2; shift ;;
        -m) seconds=$(($2 * 60)); shift ;;
        -hrs) seconds=$(($2 * 3600)); shift ;;
        -resultName) results=$2; shift ;;
        -exit) code=$2; shift ;;
    esac
    shift
done
echo "$name stand-in module, parameters: $params"
# The wait holds no copy of standard output, so a killed module ends its output at once.
sleep "$seconds" </dev/null >/dev/null 2>&1
printf '%s Results\nParameters: %s\nExit Code: %s\n' "$name" "$params" "$code" > "$results"
exit "$code"
